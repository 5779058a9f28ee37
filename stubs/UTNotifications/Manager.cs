// Plain stand-in for the notifications plug-in (third-party UTNotifications), not its code. Nothing
// reaches the phone's notification service: posted and scheduled notifications are kept in
// Manager.Instance.Notifications (readable by tests), and Manager.Tap(...) plays the user tapping
// one. Events are raised at once on the caller's thread. What is posted or scheduled is printed to
// the device's log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData)
        {
            this.title = title;
            this.text = text;
            this.id = id;
            this.userData = userData;
        }

        public readonly string title;
        public readonly string text;
        public readonly int id;
        /// <summary>May be null; a "url" entry is the push's deep link.</summary>
        public readonly IDictionary<string, string> userData;
    }

    /// <summary>A notification kept by the stand-in: posted now, or scheduled (and maybe repeating).</summary>
    public class ScheduledNotification
    {
        public int id;
        public string title;
        public string text;
        public IDictionary<string, string> userData;
        public string notificationProfile;
        public int badgeNumber;
        public DateTime triggerAt;
        /// <summary>0 when it does not repeat.</summary>
        public int intervalSeconds;
    }

    public class Manager
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
        public delegate void OnNotificationClickedHandler(ReceivedNotification notification);
        public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

        private static Manager s_instance;
        private readonly List<ScheduledNotification> _notifications = new List<ScheduledNotification>();
        private ReceivedNotification _startedFrom;

        public event OnSendRegistrationIdHandler OnSendRegistrationId;
        public event OnNotificationClickedHandler OnNotificationClicked;
        public event OnNotificationsReceivedHandler OnNotificationsReceived;

        public static Manager Instance
        {
            get
            {
                if (s_instance == null) { s_instance = new Manager(); }
                return s_instance;
            }
        }

        public bool Initialized { get; private set; }
        public string RegistrationId { get; private set; }
        public IList<ScheduledNotification> Notifications { get { return _notifications.AsReadOnly(); } }

        /// <summary>Registers for pushes: a registration id is made and sent through OnSendRegistrationId.</summary>
        public bool Initialize(bool willHandleReceivedNotifications, int iconMask, bool updateServicesIfRequired)
        {
            if (!Initialized)
            {
                Initialized = true;
                RegistrationId = "local-" + Guid.NewGuid().ToString("N");
                if (OnSendRegistrationId != null) { OnSendRegistrationId("Local", RegistrationId); }
            }
            if (_startedFrom != null)
            {
                ReceivedNotification tapped = _startedFrom;
                _startedFrom = null;
                if (OnNotificationClicked != null) { OnNotificationClicked(tapped); }
            }
            return true;
        }

        public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            _Keep(id, title, text, userData, notificationProfile, badgeNumber, 0, 0);
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            _Keep(id, title, text, userData, notificationProfile, badgeNumber, triggerInSeconds, 0);
        }

        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            _Keep(id, title, text, userData, notificationProfile, badgeNumber, firstTriggerInSeconds, intervalSeconds);
        }

        public void CancelNotification(int id) { _notifications.RemoveAll(n => n.id == id); }

        public void CancelAllNotifications() { _notifications.Clear(); }

        /// <summary>The user taps a notification (a server push, or one the app posted): raises OnNotificationClicked.</summary>
        public static void Tap(string title, string text, int id, IDictionary<string, string> userData)
        {
            Manager m = Instance;
            m._notifications.RemoveAll(n => n.id == id && n.intervalSeconds == 0);
            if (m.OnNotificationClicked != null) { m.OnNotificationClicked(new ReceivedNotification(title, text, id, userData)); }
        }

        /// <summary>The app is started by the user tapping this notification: OnNotificationClicked is raised for it once Initialize has run.</summary>
        public static void StartedFrom(ReceivedNotification notification) { Instance._startedFrom = notification; }

        /// <summary>Notifications arrive while the app runs: raises OnNotificationsReceived.</summary>
        public static void Receive(IList<ReceivedNotification> notifications)
        {
            if (Instance.OnNotificationsReceived != null) { Instance.OnNotificationsReceived(notifications); }
        }

        private void _Keep(int id, string title, string text, IDictionary<string, string> userData, string profile, int badge, int inSeconds, int interval)
        {
            // One notification per id: a new one with the same id replaces it.
            _notifications.RemoveAll(n => n.id == id);
            _notifications.Add(new ScheduledNotification
            {
                id = id, title = title, text = text, userData = userData, notificationProfile = profile, badgeNumber = badge,
                triggerAt = DateTime.Now.AddSeconds(inSeconds), intervalSeconds = interval
            });
            Console.Error.WriteLine("[UTNotifications] notification " + id + " \"" + text + "\" " + (inSeconds > 0 ? "in " + inSeconds + " s" : "now") + (interval > 0 ? ", every " + interval + " s" : string.Empty));
        }
    }
}
