// Stands in for Android.App (Mono.Android): activities, the application and the notification tray.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        /// <summary>
        /// One application object per process.
        /// </summary>
        internal static readonly Application Instance = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Application Application
        {
            get { return Application.Instance; }
        }

        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// The stand-in user allows every request: the permissions are granted and the result is
        /// handed back to the activity, as Android does once the user answers.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Permission[] results = new Permission[permissions.Length];
            lock (GrantedPermissions)
            {
                foreach (string permission in permissions)
                {
                    RequestedPermissions.Add(permission);
                    GrantedPermissions.Add(permission);
                }
            }
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = Permission.Granted;
            }
            // The result is delivered before RequestPermissions returns, and every permission
            // comes back as Granted; on Android the call returns at once and
            // OnRequestPermissionsResult follows later, once the user answers.
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void Finish()
        {
            // Only IsFinishing is set here; on Android, Finish also goes on to pause, stop and
            // destroy the activity.
            IsFinishing = true;
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        Immutable = 67108864,
        UpdateCurrent = 134217728
    }

    public class PendingIntent
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        private static readonly Dictionary<(int, Type), PendingIntent> issued = new Dictionary<(int, Type), PendingIntent>();

        /// <summary>
        /// The intent that is started when the pending intent is sent.
        /// </summary>
        public Intent Intent { get; private set; }

        /// <summary>
        /// As on Android, the same request code and activity give back the same pending intent;
        /// UpdateCurrent gives it the new intent's extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (issued)
            {
                PendingIntent pending;
                // Only the request code and activity type are matched, and the OneShot and
                // Immutable flags change nothing here; on Android, a OneShot pending intent can be
                // sent only once.
                if (!issued.TryGetValue((requestCode, intent.ActivityType), out pending))
                {
                    pending = issued[(requestCode, intent.ActivityType)] = new PendingIntent(intent);
                }
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                {
                    pending.Intent = intent;
                }
                return pending;
            }
        }
    }

    public class Notification
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    /// <summary>
    /// The phone's notification tray. It shows a notification only on a channel that exists and
    /// while the app holds POST_NOTIFICATIONS (Android 13), as Android does.
    /// </summary>
    public class NotificationManager
    {
        internal static readonly NotificationManager Tray = new NotificationManager();

        private readonly object locker = new object();

        /// <summary>
        /// Channels by id.
        /// </summary>
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        /// <summary>
        /// Notifications in the tray now, by notification id.
        /// </summary>
        public Dictionary<int, Notification> Active { get; } = new Dictionary<int, Notification>();

        /// <summary>
        /// Every notification that was shown, in order.
        /// </summary>
        public List<Notification> Posted { get; } = new List<Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (locker)
            {
                Channels[channel.Id] = channel;
            }
        }

        public void CancelAll()
        {
            lock (locker)
            {
                Active.Clear();
            }
        }

        public void Cancel(int id)
        {
            lock (locker)
            {
                Active.Remove(id);
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (locker)
            {
                if (notification.ChannelId == null || !Channels.ContainsKey(notification.ChannelId))
                {
                    return;
                }
                if (Application.Instance.CheckSelfPermission("android.permission.POST_NOTIFICATIONS") != Permission.Granted)
                {
                    return;
                }
                Active[id] = notification;
                Posted.Add(notification);
            }
        }

        /// <summary>
        /// Forgets channels and notifications (a fresh install).
        /// </summary>
        internal void Reset()
        {
            lock (locker)
            {
                Channels.Clear();
                Active.Clear();
                Posted.Clear();
            }
        }
    }
}
