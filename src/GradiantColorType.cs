/// <summary>
/// The palette entries of ColorToolManager; the values are set in the scene data.
/// </summary>
public enum GradiantColorType
{
}
