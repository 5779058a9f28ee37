namespace WelsaRix
{
    /// <summary>
    /// The permissions the app asks the phone for, by the request code the activity takes
    /// (MainNativeActivity checks the camera as code 2).
    /// </summary>
    public enum SmartPermissionCode
    {
        CAMERA = 2,
    }
}
