/*
 * Starts the app: registers the notification service, sets shared week and year state, and opens
 * the login page unless a stored user has finished the intro. Quote or friend IDs passed in from
 * an Android notification are kept and used once in OnStart. OnSleep records the time so OnResume
 * can broadcast "AppResumedNewDay" when the calendar day has changed, then check the store for a
 * newer version at most once a week.
 */
using SevenDays.Helpers;
using SevenDays.Interfaces;
using SevenDays.Models;
using SevenDays.Services;
using SevenDays.Views;
using Syncfusion.Licensing;
using System;
using System.Linq;
using Xamarin.Forms;



namespace SevenDays
{
    public partial class App : Application
    {
        static DatabaseService database;

        public DateTime GlobalCurrentMonday;
        public DateTime GlobalLoadedMonday;
        public bool GlobalShowComplete;

        /// <summary>
        /// Reads the user from the database on every access, so callers always see the stored row;
        /// this can be null before the first user is saved.
        /// </summary>
        public UserModel GlobalUser { get { return Database.UserGet(); } }

        /// <summary>
        /// Creates the one DatabaseService on first access and returns that same instance to every
        /// later caller.
        /// </summary>
        public static DatabaseService Database
        {
            get
            {
                if (database == null)
                    database = new DatabaseService(true);
                return database;
            }
        }

        public int GlobalGoalYear;
        public int? GlobalGoalsGoalID;
        public int? GlobalHabitTodoCalendarID;
        public bool GlobalHabitTodoFilterChanged;
        public bool GlobalGoalsFilterChanged;
        public int? GlobalQuoteID;
        public bool GlobalQuoteLiked;
        public bool GlobalUpdateFriends = true;
        /// <summary>
        /// Stays null until the first OnSleep, so a resume before any sleep raises no new-day
        /// message.
        /// </summary>
        private DateTime? WentToSleep;
        public bool UpdateCalendar = true;
        int GlobalAndroidNotificationQuoteID;
        int GlobalAndroidNotificationFriendID;

        public App(int quoteID = 0, int friendID = 0)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();
            DependencyService.Register<NotificationHubService>();

            GlobalCurrentMonday = CalendarHelper.GetMonday(DateTime.Now);
            // Starts the loaded week equal to the current week.
            GlobalLoadedMonday = GlobalCurrentMonday;
            GlobalGoalYear = DateTime.Now.Year;

            var user = Database.UserGet();

            if (user == null || user.SettingCompletedIntro == false)
                // It's the first time this app has been run - go to welcome page...
                MainPage = new NavigationPage(new LoginPage());
            else
                // Not the first run, proceed to app...
                MainPage = new AppShell();


            // Zero means the app was not opened from a notification.
            GlobalAndroidNotificationQuoteID = quoteID;
            GlobalAndroidNotificationFriendID = friendID;
        }

        protected override void OnStart()
        {
            GlobalCurrentMonday = CalendarHelper.GetMonday(DateTime.Now);
            // The badge is cleared both here and in OnResume.
            DependencyService.Get<ITurnOnNotifications>().ResetBadge();

            try
            {
                string shellPageName = "appshell";
                var page = Application.Current.MainPage;
                // A quote takes precedence over a friend. Each ID is reset to zero even when the
                // main page is not the shell (for example the login page), so it acts only once.
                // The shell is detected by its lower-cased type name containing "appshell".
                if (GlobalAndroidNotificationQuoteID > 0)
                {
                    if (page.ToString().ToLower().Contains(shellPageName))
                        Shell.Current.Navigation.PushModalAsync(new QuotePage(GlobalAndroidNotificationQuoteID, null, false));
                    GlobalAndroidNotificationQuoteID = 0;
                }
                else if (GlobalAndroidNotificationFriendID > 0)
                {
                    if (page.ToString().ToLower().Contains(shellPageName))
                        Shell.Current.CurrentItem.CurrentItem = Shell.Current.CurrentItem.Items.Where(n => n.Title == "Friends").FirstOrDefault();
                    GlobalAndroidNotificationFriendID = 0;
                }
            }
            catch { }

        }

        protected override void OnSleep()
        {
            WentToSleep = DateTime.Now;
        }

        protected override async void OnResume()
        {
            DependencyService.Get<ITurnOnNotifications>().ResetBadge();

            GlobalCurrentMonday = CalendarHelper.GetMonday(DateTime.Now);

            // Only the date part is compared: sleeping at 23:50 and resuming at 00:10 the next day
            // sends the message, while sleeping at 09:00 and resuming at 20:00 the same day does
            // not.
            if (WentToSleep.HasValue)
                if (WentToSleep.Value.Year != DateTime.Now.Year || WentToSleep.Value.Month != DateTime.Now.Month || WentToSleep.Value.Day != DateTime.Now.Day)
                    MessagingCenter.Send<object, Object>(this, "AppResumedNewDay", null);

            await CheckForAppUpdate();
        }

        async System.Threading.Tasks.Task CheckForAppUpdate()
        {
            try
            {
                var user = Database.UserGet();
                // The time of asking is saved before the store is queried, so a failed check or a
                // "No" answer also waits another seven days; a null user throws and is swallowed
                // by the catch.
                if (user.SettingLastAskedToUpdate < DateTime.Now.AddDays(-7) && GeneralHelper.HasInternetAccess())
                {
                    user.SettingLastAskedToUpdate = DateTime.Now;
                    Database.UserUpdate(user);

                    if (!await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion())
                    {
                        var answer = await Current.MainPage.DisplayAlert("New Version", "There is a new version of this app available. Would you like to update the app now?", "Yes", "No - Ask again later");
                        if (answer)
                            await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                    }
                }
            }
            catch { }
        }
    }
}
