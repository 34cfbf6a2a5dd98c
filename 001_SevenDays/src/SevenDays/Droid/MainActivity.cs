/*
 * Boots the Android app by initialising Xamarin.Essentials, Xamarin.Forms and user dialogs, then
 * reading an optional quote ID or friend-progress user ID from the launching intent's extras. It
 * then sets up notifications before handing both IDs to the shared App. The setup order is: check
 * Play Services, create the channel, start the notification hub and tag the stored user, ask for
 * the post-notifications permission, then clear notifications already shown. Nearly every step
 * catches its own exceptions, so startup carries on past a failure.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using SevenDays.Models;
using Xamarin.Forms;
using Android.Content;
using WindowsAzure.Messaging.NotificationHubs;
using Android.Content.PM;
using Android.Gms.Common;
using Xamarin.Essentials;

namespace SevenDays.Droid
{
    [Activity(Label = "7 Days", Icon = "@mipmap/icon", Theme = "@style/MainTheme",
        LaunchMode = LaunchMode.Standard,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize,
        MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Essentials and Forms are initialised before LoadApplication, and the permission
            // callback below forwards to Essentials, which needs this Init first.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);

            // Both IDs default to 0. TryParse also writes 0 when the extra is missing or not a
            // number, so "abc" gives 0.
            int QuoteID = 0;
            int FriendProgressUserID = 0;
            try
            {
                if (this.Intent.Extras != null)
                {
                    // The loop breaks at the first of the two keys it meets, so at most one ID is
                    // read. The key set's iteration order decides which.
                    foreach (string key in this.Intent.Extras.KeySet())
                    {
                        if (key == "quoteid")
                        {
                            int.TryParse(this.Intent.Extras.GetString(key), out QuoteID);
                            break;
                        }
                        if (key == "friendprogressuserid")
                        {
                            int.TryParse(this.Intent.Extras.GetString(key), out FriendProgressUserID);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            // Each of these catches its own exceptions, so a failure in one does not stop the
            // others or the app from loading.
            PlayServicesAvailable();
            CreateNotificationChannel();
            NotificationCode();
            ClearNotificationBadge();

            // App receives 0 for any ID the intent did not supply.
            LoadApplication(new App(QuoteID, FriendProgressUserID));
        }
        
        void NotificationCode()
        {
            try
            {
                //Notification hubs
                NotificationHub.SetListener(new AzureListener());
                // The listener is set before Start. The template is then registered under the name
                // defaultTemplate, with the body from AppConstants.
                NotificationHub.Start(this.Application, AppConstants.NotificationHubName, AppConstants.ListenConnectionString);
                var template = new InstallationTemplate { Body = AppConstants.FCMTemplateBody };
                NotificationHub.SetTemplate("defaultTemplate", template);
            }
            catch
            {
            }

            try
            {
                //Set User ID in notification service
                UserModel user = App.Database.UserGet();
                // Only a stored user with a positive ID is tagged. For user 42 the tag is
                // "userid:42" and the hub user ID is "42".
                if (user != null && user.UserID > 0)
                {
                    try
                    {
                        string tag = "userid:" + user.UserID.ToString();
                        NotificationHub.AddTags(new string[] { tag });
                        NotificationHub.SetUserId(user.UserID.ToString());
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            try
            {
                // POST_NOTIFICATIONS is requested only on Android 13 (Tiramisu) and later, so
                // older versions skip it. The result for request code 0 arrives in
                // OnRequestPermissionsResult.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    if (CheckSelfPermission("android.permission.POST_NOTIFICATIONS") != Permission.Granted)
                    {
                        this.RequestPermissions(new string[] { "android.permission.POST_NOTIFICATIONS" }, 0);
                    }
                }
            }
            catch
            {
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards the result to Xamarin.Essentials so any permission request it is waiting on
            // completes, then to the base activity.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public bool PlayServicesAvailable()
        {
            try
            {
                // Any status other than Success, or an exception from the query, gives false.
                var queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                if (queryResult != ConnectionResult.Success)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void ClearNotificationBadge()
        {
            try
            {
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                // CancelAll removes every notification this app has posted.
                notificationManager.CancelAll();
            }
            catch
            {
            }
        }

        void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8.0 (API level 26), so nothing is
            // created below that.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                try
                {
                    string name = AppConstants.NotificationChannelName;
                    // The same constant serves as both the channel ID and its visible name.
                    var channel = new NotificationChannel(name, name, NotificationImportance.Default)
                    {
                        Description = string.Empty
                    };

                    var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                    notificationManager.CreateNotificationChannel(channel);
                }
                catch
                {
                }
            }
        }
    }
}
