namespace WelsaRix
{
    /// <summary>
    /// The phone's side of MainNativeActivity: permissions, the device id and the free space.
    /// </summary>
    public interface IMainNativeActivityExtension
    {
        void Init();
        bool HasPermissionGranted(int requestCode);
        void AskPermission(int requestCode);
        string GetUniqueId();
        long GetFreeSize();
    }
}
