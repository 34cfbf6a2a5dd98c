/*
 * Holds app-wide settings as static properties with public setters, so any code can read or
 * replace them at runtime: notification hub and push template values, blob storage connection
 * strings, store subscription product names and user-facing error texts. MonthlySubscriptionName
 * picks the store product name from Device.RuntimePlatform, so callers need no platform check of
 * their own.
 */
using Xamarin.Forms;

namespace SevenDays
{
    /// <summary>
    /// A collection of the app's constants.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// The key used when notifying the app that a user received a notification
        /// </summary>
        public static string NotificationReceivedKey { get; set; } = "NotificationReceived";

        /// <summary>
        /// Azure Notification Hub variables.
        /// </summary>
        public static string NotificationHubName { get; set; } = "<NOTIFICATION_HUB_NAME>";
        public static string ListenConnectionString { get; set; } = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        /// <summary>
        /// The $(messageParam) expression is filled by the notification hub from the message
        /// property of a template send, and the payload also sets the badge to 1 and plays the
        /// default sound.
        /// </summary>
        public static string APNTemplateBody { get; set; } = "{\"aps\":{\"alert\":\"$(messageParam)\",\"sound\":\"default\",\"badge\":1}}";
        /// <summary>
        /// The Android template sends a data-only payload under the key "message", so the app
        /// itself must read it and build any visible notification.
        /// </summary>
        public static string FCMTemplateBody { get; set; } = "{\"data\":{\"message\":\"$(messageParam)\"}}";
        public static string NotificationChannelName { get; set; } = "General";
        public static int NotificationChannelID { get; set; } = 100;

        public static string AzureConnectionStringBlobBackups { get; set; } = "DefaultEndpointsProtocol=https;AccountName=<BACKUPS_ACCOUNT_NAME>;AccountKey=<BACKUPS_ACCOUNT_KEY>;EndpointSuffix=core.windows.net";
        public static string AzureConnectionStringBlobImages { get; set; } = "DefaultEndpointsProtocol=https;AccountName=<IMAGES_ACCOUNT_NAME>;AccountKey=<IMAGES_ACCOUNT_KEY>;EndpointSuffix=core.windows.net";

        /// <summary>
        /// Subscription details
        /// </summary>
        public static string iOSMonthlySubscriptionName { get; set; } = "7DaysMonthlySubscription";
        /// <summary>
        /// The Android name is all lower case while the iOS one is mixed case, so the two are not
        /// interchangeable.
        /// </summary>
        public static string AndroidMonthlySubscriptionName { get; set; } = "7daysmonthlysubscription";
        public static string MonthlySubscriptionName()
        {
            // Only an exact "iOS" match returns the iOS name; "Android" and every other platform
            // value fall through to the Android name.
            if (Device.RuntimePlatform == "iOS")
            {
                return iOSMonthlySubscriptionName;
            }
            else
            {
                return AndroidMonthlySubscriptionName;
            }
        }

        // Error messages
        public static string MsgNoInternet { get; set; } = "Please ensure you have internet access and try again.";
        public static string MsgDefaultError { get; set; } = "An error occurred. Please try again or contact support via support@habits.example.";

        // Other
        public static string UserPictureUrl = "https://images.example/images/";
    }
}
