// Stands in for Azure Notification Hubs for Android (WindowsAzure.Messaging.NotificationHubs): registration and delivery.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        IDictionary<string, string> Data { get; }
        string Title { get; }
        string Body { get; }
    }

    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    public class InstallationTemplate
    {
        public string Body { get; set; }
    }

    /// <summary>
    /// Records what the app registers; Deliver hands a message to the registered listener, as a
    /// phone does when a push arrives.
    /// </summary>
    public static class NotificationHub
    {
        public static INotificationListener Listener { get; private set; }
        public static Application Application { get; private set; }
        public static string HubName { get; private set; }
        public static string ConnectionString { get; private set; }
        public static Dictionary<string, InstallationTemplate> Templates { get; } = new Dictionary<string, InstallationTemplate>();
        public static List<string> Tags { get; } = new List<string>();
        public static string UserId { get; private set; }

        public static void SetListener(INotificationListener listener)
        {
            Listener = listener;
        }

        public static void Start(Application application, string hubName, string connectionString)
        {
            Application = application;
            HubName = hubName;
            ConnectionString = connectionString;
        }

        public static void SetTemplate(string name, InstallationTemplate template)
        {
            Templates[name] = template;
        }

        public static void AddTags(string[] tags)
        {
            foreach (string tag in tags)
            {
                if (!Tags.Contains(tag))
                {
                    Tags.Add(tag);
                }
            }
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Delivers a push message to the listener. Returns false when nothing would receive it
        /// (the hub was not started or has no listener).
        /// </summary>
        public static bool Deliver(IDictionary<string, string> data, string title = null, string body = null)
        {
            if (Listener == null || Application == null)
            {
                return false;
            }
            Listener.OnPushNotificationReceived(Application, new NotificationMessage(data, title, body));
            return true;
        }

        /// <summary>
        /// Forgets the registration (a fresh install).
        /// </summary>
        public static void Reset()
        {
            Listener = null;
            Application = null;
            HubName = null;
            ConnectionString = null;
            Templates.Clear();
            Tags.Clear();
            UserId = null;
        }

        private class NotificationMessage : INotificationMessage
        {
            public NotificationMessage(IDictionary<string, string> data, string title, string body)
            {
                Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
                Title = title;
                Body = body;
            }

            public IDictionary<string, string> Data { get; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}
