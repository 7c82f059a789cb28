// Stand-in for the UTNotifications asset (UTNotifications.Manager): keeps scheduled local notifications for the host to read.
using System.Collections.Generic;

namespace UTNotifications
{
    /// <summary>One notification as ScheduleNotification received it.</summary>
    public class ScheduledNotification
    {
        public int triggerInSeconds;
        public string title;
        public string text;
        public int id;
        public int badgeNumber;
    }

    public abstract class Manager
    {
        private static Manager instance;

        /// <summary>The single manager, made on first use.</summary>
        public static Manager Instance
        {
            get
            {
                if (instance == null)
                    instance = new LocalManager();
                return instance;
            }
        }

        /// <summary>Drops the manager and everything it kept (tests).</summary>
        public static void Reset() { instance = null; }

        /// <summary>Notifications scheduled and not cancelled, in order.</summary>
        public List<ScheduledNotification> Scheduled { get; } = new List<ScheduledNotification>();

        public bool Initialized { get; protected set; }

        public abstract bool Initialize(bool willHandleReceivedNotifications);
        public abstract void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<object> buttons = null);
        public abstract void CancelAllNotifications();
        public abstract void SetBadge(int bandgeNumber);

        private sealed class LocalManager : Manager
        {
            public override bool Initialize(bool willHandleReceivedNotifications)
            {
                Initialized = true;
                return true;
            }

            public override void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<object> buttons = null)
            {
                // Nothing is handed to the system as in the real asset; the call only appends to
                // Scheduled, dropping userData, notificationProfile and buttons.
                Scheduled.Add(new ScheduledNotification { triggerInSeconds = triggerInSeconds, title = title, text = text, id = id, badgeNumber = badgeNumber });
            }

            public override void CancelAllNotifications() { Scheduled.Clear(); }

            /// <summary>
            /// Empty here; the real asset sets the app icon badge.
            /// </summary>
            public override void SetBadge(int bandgeNumber) { }
        }
    }
}
