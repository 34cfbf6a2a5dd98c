using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using WindowsAzure.Messaging.NotificationHubs;

namespace SevenDays.Droid
{
    /// <summary>
    /// Receives the hub's pushes. Android gets a data-only payload, so the app shows its "message"
    /// itself on the "General" channel, with a tap opening MainActivity with every key of the data
    /// as an extra (quoteid, friendprogressuserid).
    /// </summary>
    public class AzureListener : INotificationListener
    {
        // Each push gets its own notification id and pending-intent request code, so pushes stay
        // side by side in the tray and each tap opens its own extras.
        private static int lastNotificationID = Environment.TickCount;

        public void OnPushNotificationReceived(Context context, INotificationMessage message)
        {
            IDictionary<string, string> data = message.Data ?? new Dictionary<string, string>();
            string text;
            if (!data.TryGetValue("message", out text))
            {
                text = message.Body;
            }

            int notificationID = Interlocked.Increment(ref lastNotificationID);
            var intent = new Intent(context, typeof(MainActivity));
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }
            var pendingIntent = PendingIntent.GetActivity(context, notificationID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notification = new Notification.Builder(context, AppConstants.NotificationChannelName)
                .SetContentTitle(message.Title ?? "7 Days")
                .SetContentText(text)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(notificationID, notification);
        }
    }
}
