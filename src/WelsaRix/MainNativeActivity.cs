/*
 * Gives one MonoBehaviour access point for native Android permission checks, a device unique id
 * and free-storage size, passing each call to an extension object created in Awake. Awake keeps
 * the first instance as the static Instance; any later instance returns early and never gets an
 * extension, so callers should go through Instance. AskPermission stores the requested code and
 * its callback, and the _callback_ methods later invoke that stored callback with the result. A
 * denial whose argument is "false" adds the code to the saved ShouldAskPermission list, and
 * HasPermission consults that list.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    public class MainNativeActivity : MonoBehaviour
    {
        static MainNativeActivity s_instance;
        public static MainNativeActivity Instance { get { return s_instance; } }

        IMainNativeActivityExtension MainNativeActivityExtension;

        UnityAction<bool> _callbackPermission;

        SmartPermissionCode _askedPernmission;

        void Awake()
        {
            // Only the first instance sets itself up, so a later copy's extension field stays
            // null.
            if (s_instance != null) {
                return;
            }
            s_instance = this;


            Debug.Log("Smart Permission Android Extension Created");
           
            MainNativeActivityExtension = new MainNativeActivityAndroidExtension();

            if (MainNativeActivityExtension != null) {
                MainNativeActivityExtension.Init();
                Debug.Log("Unique Id " + MainNativeActivityExtension.GetUniqueId());
                Debug.Log("SMARTPERMISSION " + MainNativeActivityExtension.GetFreeSize());
            } else {
                Debug.LogWarning(" MainNativeActivity creation failed");
            }
        }

        public bool HasPermissionGranted(SmartPermissionCode requestCode)
        {
            return MainNativeActivityExtension.HasPermissionGranted((int)requestCode);
        }

        //if false please do not ask again
        public void AskPermission(SmartPermissionCode requestCode, UnityAction<bool> callbackPermission)
        {
            MainNativeActivityExtension.AskPermission((int)requestCode);
            // Only one request is tracked at a time: a new call replaces the stored code and
            // callback, so a reply is applied to the latest request.
            _askedPernmission = requestCode;

            _callbackPermission = callbackPermission;
        }

        public string GetUniqueCode()
        {
            return MainNativeActivityExtension.GetUniqueId();
        }

        public long GetFreeSize()
        {
            return MainNativeActivityExtension.GetFreeSize();
        }


        public void _callback_OnPermissionGranted(string dummy)
        {
            if (_callbackPermission != null) {
                _callbackPermission.Invoke(true);
            }
            Debug.Log("Callback on Permission Successfully Granted");
        }

        public void _callback_OnPermissionDenied(string dummy)
        {
            if (_callbackPermission != null) {
                _callbackPermission.Invoke(false);

                // The code is saved only when the argument is exactly "false" and a callback was
                // registered; any other argument only reports the denial.
                if (! string.IsNullOrEmpty(dummy) && dummy.Equals("false")) {                
                    DatasManager.Instance.playerSaveJson.ShouldAskPermission.Add((int)_askedPernmission);
                    DatasManager.Instance.SavePlayerInfo();
                }
            }
            Debug.Log("Callback on Permission Denied" + dummy);
        }

        public bool HasPermission(SmartPermissionCode smartPersmission)
        {
            DatasManager datamanager = DatasManager.Instance;
            // An empty list means nothing was permanently refused, so every permission counts as
            // askable. For example, with the list {2}, code 2 not granted returns false, while
            // code 3 returns true.
            if (HasPermissionGranted(smartPersmission) || datamanager.playerSaveJson.ShouldAskPermission.Count == 0) {				
                return true;
            }
            // He has been asked and should not ask me again
            if (datamanager.playerSaveJson.ShouldAskPermission.Contains((int)smartPersmission)) {
                return false;
            }
            return true;
        }

        private void CheckPermission()
        {
            Debug.Log("Current Activity Smart Permissions");
            // Code 2 is checked and requested directly here, without the stored callback or the
            // saved list.
            bool granted = MainNativeActivityExtension.HasPermissionGranted(2);
            if (!granted) {
                MainNativeActivityExtension.AskPermission(2);
                Debug.Log("Current Activity Permission Granted");
            }
        }
    }

}
