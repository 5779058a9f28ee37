/*
 * Connects the game to the UTNotifications plugin. Init makes the first instance the shared one,
 * subscribes to plugin events and then initializes the plugin. The registration callback stores
 * the provider and id that RegisterDeviceToHouston later sends through ConnectionManager. A
 * clicked notification fills the push fields and any url deep link, which CheckPushDeeplink later
 * hands to DeepLinkManager. Local notifications are posted, scheduled and cancelled with their
 * LocalNotifType value as the notification id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;

using uPromise;
using WebSocketSharp;

#pragma warning disable 0414
namespace WelsaRix {
    class NotificationManager : Manager {

        /// <summary>
        /// Each value is used as the plugin notification id, so a type always maps to the same id,
        /// which CancelLocalNotification relies on.
        /// </summary>
        public enum LocalNotifType
        {
            None = 0,
            WalletFull = 1,
            ReminderCall = 2,
        }

        const string BADGE_RESET_SENT = "badgeResetSent";
        /// <summary>
        /// Holds the first instance that ran Init and is null until then.
        /// </summary>
        static NotificationManager s_instance;
        private string _registrationID;
        private string _providerName;

        public string pushType = string.Empty;
        public string deepLink;
        public int pushId;
        public string pushOrigin;
        public string pushName;

        public bool IsDeepLinkTriggered = false;

        public NotificationManager()
        {
        }

        public static NotificationManager Instance{
            get{ return s_instance; }
        }

        /// <summary>
        /// Only the first call does work, so later instances return early and never subscribe to
        /// plugin events.
        /// </summary>
        public override void Init()
        {
            if (s_instance != null)
                return;

            s_instance = this;
            _RegisterEvents();
        }

        /// <summary>
        /// Stores the values that RegisterDeviceToHouston sends, and both stay null until the
        /// plugin raises this event.
        /// </summary>
        private void OnSendRegistrationId(string providerName, string registrationId)
        {
            _registrationID = registrationId;
            _providerName = providerName;
        }

		public Promise RegisterDeviceToHouston()
		{
			// The platform name, for example Android, is sent along with the stored id and
			// provider.
			string platform = Application.platform.ToString();
			return ConnectionManager.Instance.SendRegisterDevice (_registrationID, _providerName, platform);
		}

        private void OnNotificationClicked(ReceivedNotification notification)
        {
            Debug.Log("NotificationManager : Notification clicked! text: " + notification.text);
            Debug.Log("NotificationManager : Notification ID " + notification.id);
            pushId = notification.id;
            pushName = notification.title;
            // A title of Daily with id 7 gives the pushType Daily_7.
            pushType = pushName + "_" + pushId.ToString();
            pushOrigin = "Server";

            // Without user data, the deepLink field keeps whatever value it held before.
            if (notification.userData == null)
            {
                Debug.Log("NotificationManager : No user data, no deep link");
            }
            else
            {
                // The url entry is stored in deepLink for CheckPushDeeplink to use later.
                notification.userData.TryGetValue("url", out deepLink);

                if (!string.IsNullOrEmpty(deepLink))
                {
                    IsDeepLinkTriggered = true;
                    Debug.Log("NotificationManager: Deeplink is " + deepLink);
                }
            }
            DNAManager.Instance.SendPushNotification();
        }

        protected void OnNotificationsReceived(IList<ReceivedNotification> receivedNotifications)
        {
            foreach (var notification in receivedNotifications)
            {
                Debug.Log("NotificationManager : Notification recieved as " + notification.text);
            }
        }

        void _RegisterEvents()
        {
            UTNotifications.Manager.Instance.OnSendRegistrationId += OnSendRegistrationId;
            UTNotifications.Manager.Instance.OnNotificationClicked += OnNotificationClicked;
            UTNotifications.Manager.Instance.OnNotificationsReceived += OnNotificationsReceived;

            // The handlers are attached before Initialize, so events raised while the plugin
            // initializes reach them.
            bool result = UTNotifications.Manager.Instance.Initialize(true, 1 /*IconTypeMask.Small*/, true);
        }

        /// <summary>
        /// Detaches the registration and click handlers from the plugin instance.
        /// </summary>
        public override void OnDelete()
        {
            UTNotifications.Manager.Instance.OnSendRegistrationId -= OnSendRegistrationId;
            UTNotifications.Manager.Instance.OnNotificationClicked -= OnNotificationClicked;
        }

        public void PostLocalNotification(string title, string body, LocalNotifType type)
        {
            UTNotifications.Manager.Instance.PostLocalNotification(title, body, (int)type, null, null, -1);
        }

        public void PostScheduleNotification(int triggerTime, string title, string body, LocalNotifType type, IDictionary<string, string> userData = null)
        {
            UTNotifications.Manager.Instance.ScheduleNotification(triggerTime, title, body, (int)type, userData, null, -1);
        }

        public void PostScheduleNotificationRepeate(int firstTriggerTime, int intervalTime, string title, string body, LocalNotifType type, IDictionary<string, string> userData = null)
        {
            UTNotifications.Manager.Instance.ScheduleNotificationRepeating(firstTriggerTime, intervalTime, title, body, (int)type, userData, null, -1);
        }

        public void CancelLocalNotification(LocalNotifType type)
        {
            // Cancels by the same id that posting and scheduling used for this type.
            UTNotifications.Manager.Instance.CancelNotification((int)type);
        }

        public void ResetAllNotification()
        {
            // Clears every notification, including any not tied to a LocalNotifType.
            UTNotifications.Manager.Instance.CancelAllNotifications();
        }

        public void CheckPushDeeplink()
        {
            // Does nothing until a click has stored a non-empty link.
            if (!string.IsNullOrEmpty(deepLink))
            {
                DeepLinkManager.Instance.HandleDeepLink(deepLink, () =>
                {
                    // Clearing the field here means the link is handled once, and a later call
                    // finds it empty.
                    deepLink = string.Empty;
                    return true;
                }, (viewToShow) =>
                {
                    // Reports the view that the link opens to DNAManager as a notification-open
                    // popup action.
                    DNAManager.Instance.SendPopupAction(viewToShow, DNAManager.PopupActionType.NotifOpen, string.Empty);
                }
                );
            }
        }
    }
}
