/// <summary>
/// Constants of the app's configuration. The store's public key, with which the billing plug-in
/// checks purchase signatures, is not part of this code base: it is left empty, so no signature
/// can be checked as valid with it.
/// </summary>
public static class GameConstants
{
    public const string GoogleStorePublicKey = "";
}
