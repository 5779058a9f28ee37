using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// Forwards calls to the current Unity Android activity. Init must run first; before that,
    /// checks return false and requests do nothing.
    /// </summary>
    public class MainNativeActivityAndroidExtension : IMainNativeActivityExtension
    {
        AndroidJavaObject currentActivity;

        public MainNativeActivityAndroidExtension()
        {
          
        }

        public void Init()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");  
        }

        /// <summary>
        /// Determine whether the specified permission has granted.
        /// </summary>
        /// <returns><c>true</c> if this instance is permission granted the specified permission; otherwise, <c>false</c>.</returns>
        /// <param name="requestCode">Permission request code.</param>
        public bool HasPermissionGranted(int requestCode)
        {   // Returns true if the user has granted us this permission.
            if ( currentActivity != null) {
                // Method names must match the activity's Java methods exactly, including this
                // capitalised one.
                return currentActivity.Call<bool>("HasPermissionGranted", requestCode);         
            } 
            return false;
      
        }

        public void AskPermission(int requestCode)
        {
            if (currentActivity != null) {
                Debug.Log("SmartPermissionAndroidExtension Request Permission Code" + requestCode);
                currentActivity.Call("askPermission", requestCode);      
            }
        }



        /// <summary>
        /// Unlike the calls above, these do not check for an activity, so Init must have set one.
        /// </summary>
        public string GetUniqueId()
        {
            return currentActivity.Call<string>("getUniqueId");
        }

        public long GetFreeSize()
        {
            return currentActivity.Call<long>("getFreeSize");
        }
    }
}
