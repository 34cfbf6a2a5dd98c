/*
 * Checks backup and restore against blob storage, and the subscription flows: buying, restoring
 * purchases, renewal when the app starts and the weekly prompt to update. The tests run the app
 * through the AppHarness helpers. Each test starts a new user and acts through the visible pages
 * or the view model's commands. It then checks the local database, the `backups` container and the
 * server's JSON, which Server reads over HTTP. Replies to dialogs are given with Answer before the
 * action that raises them, and the tests read the results afterwards from LastDialog or
 * DialogsShown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Android.App;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Plugin.InAppBilling;
using Plugin.LatestVersion;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    using Launcher = Android.App.Launcher;

    public class BackupSubscriptionTests
    {
        [Fact]
        public void BackupNowAddsADatedRowWithItsBlobAndServerRecordAndAPullReloads()
        {
            StartAsNewUser();
            BackupRestoreViewModel backups = OpenBackups();

            // Text searches the visible page's logical tree, so the button is found by its caption
            // rather than by a name.
            Click(Text<Button>(Visible(), "Backup Now"));

            // A fresh user has no backups, so a single click must give exactly one row.
            RestoreModel row = Assert.Single(backups.Restores);
            Assert.Equal("Backup: Today", row.BackupLabel);
            Assert.Equal(row.BackedUp.ToString(LanguageHelper.DateTimeFormat()), row.BackedUpLabel);
            // The blob's JSON must name this user, which ties the blob to the account that made
            // it.
            Assert.Contains("\"UserID\":" + User.UserID, Container().GetBlockBlobReference(row.BlobName).DownloadText());
            // The server's backup list names the same blob as the row, so the upload and the
            // server record agree.
            Assert.Equal(row.BlobName, Server("users/backups")[0].GetProperty("BlobName").GetString());

            // A pull reloads the list from the server, where the backup is now gone.
            ApiServer.Store store = ApiServer.ApiServerHost.LastStore;
            // The removal happens under the store's own lock so it doesn't interleave with the
            // server's use of the same list.
            lock (store.Lock)
            {
                store.Data.Backups.RemoveAll(n => n.UserID == User.UserID);
            }
            RefreshView refresh = All(Visible()).OfType<RefreshView>().Single();
            // Setting IsRefreshing to true runs the RefreshView's command, as a pull gesture
            // would.
            refresh.IsRefreshing = true;
            Settle();
            // IsRefreshing dropping back to false shows that the view model finished the reload,
            // which makes the empty list a real result.
            Assert.False(refresh.IsRefreshing);
            Assert.Empty(backups.Restores);
        }

        [Fact]
        public void RestoringTheBackupBringsBackADeletedHabit()
        {
            StartAsNewUser();
            HabitModel habit = AddHabit("Walk");
            BackupRestoreViewModel backups = OpenBackups();
            Click(Text<Button>(Visible(), "Backup Now"));
            // The habit is deleted straight from the database, so only the restore can bring it
            // back.
            App.Database.HabitDelete(habit.HabitID);

            // The replies are given before the tap, because the restore raises its dialogs while
            // the command runs.
            Answer("Restore Data", "Restore Data", "Close");
            backups.ItemTapped.Execute(backups.Restores.Single());
            // The restore finishes asynchronously, so the test waits for the final dialog before
            // reading the results.
            Until(() => LastDialog.Title == "Restore");

            // The confirmation dialog reports what the backup holds: one habit here.
            Assert.Contains("1 habits", DialogsShown.Single(d => d.Title == "Backup").Message);
            Assert.Equal("Restore completed successfully.", LastDialog.Message);
            Assert.Equal("Walk", Assert.Single(App.Database.HabitList()).Name);
        }

        [Fact]
        public void OnlyOlderBackupsCanBeDeletedAndARestoreNeedsARecentBackupOfThisUser()
        {
            StartAsNewUser();
            BackupRestoreViewModel backups = OpenBackups();
            Click(Text<Button>(Visible(), "Backup Now"));
            Click(Text<Button>(Visible(), "Backup Now"));
            // The list shows the newest backup first, so index 0 is the second click's backup.
            RestoreModel newest = backups.Restores[0];
            RestoreModel older = backups.Restores[1];

            backups.ItemTappedForDelete.Execute(newest);
            Settle();
            Assert.Equal("You cannot delete your most recent backup.", LastDialog.Message);
            backups.ItemTappedForDelete.Execute(older);
            Settle();
            // Deleting the older backup removes its row, its blob and its server record, leaving
            // one of each.
            Assert.Equal(new[] { newest }, backups.Restores);
            Assert.False(Container().GetBlockBlobReference(older.BlobName).Exists());
            Assert.Equal(1, Server("users/backups").GetArrayLength());

            // A file in the container that belongs to someone else is refused.
            Container().GetBlockBlobReference(newest.BlobName).UploadText("{\"User\":{\"UserID\":" + (User.UserID + 1000) + "}}");
            Answer("Restore Data");
            backups.ItemTapped.Execute(newest);
            Settle();
            Assert.Equal("Invalid backup file.", LastDialog.Message);

            // Two days on, the list holds no backup from the last 24 hours.
            newest.BackedUp = DateTime.Now.AddDays(-2);
            backups.ItemTapped.Execute(newest);
            Settle();
            Assert.Equal("Backup Required", LastDialog.Title);
        }

        [Fact]
        public void BackupWithAnIncompleteProfileAsksForTheProfile()
        {
            StartAsNewUser();
            UserModel user = User;
            // A last name of a single space counts as missing, so a blank value is enough to make
            // the profile incomplete.
            user.LastName = " ";
            App.Database.UserUpdate(user);
            BackupRestoreViewModel backups = OpenBackups();

            Answer("Complete Profile");
            Click(Text<Button>(Visible(), "Backup Now"));

            // The dialog appeared and took the reply given earlier, which opened the profile page.
            Assert.Equal("Complete Profile", DialogsShown.Single(d => d.Title == "Profile Incomplete").Answer);
            Assert.IsType<ProfileDetailsPage>(Visible());
            // No backup was made while the profile is incomplete.
            Assert.Empty(backups.Restores);
        }

        [Fact]
        public void AFourthHabitWaitsForAPurchaseThatTheStoreTakes()
        {
            StartAsNewUser();
            // After Reset, the purchase attempt below fails until AllowNextPurchase is called.
            Billing.Reset();
            // Three habits fill the allowance, so Add on the habits page opens the subscription
            // page instead of a new habit.
            AddHabit("One");
            AddHabit("Two");
            AddHabit("Three");
            OpenTab("More");
            Tap(Text<Label>(Visible(), "Manage Habits"));
            Page habits = Visible();

            AddOn(habits);
            Page subscription = Assert.IsType<SubscriptionPage>(Visible());
            Assert.Equal("£1.99", Find<Label>(subscription, "LabelSubPrice").Text);
            Assert.Equal("  £7.96", Find<Label>(subscription, "LabelWasPrice").Text);
            Click(subscription, "ButtonSubscribe");
            Assert.Equal("Your purchase was not completed. Please try again.", LastDialog.Message);
            // A failed purchase leaves the expiry unset, both locally and on the server.
            Assert.Null(User.SubscriptionExpires);
            Assert.Equal(JsonValueKind.Null, Server("users/details").GetProperty("SubscriptionExpires").ValueKind);

            Billing.AllowNextPurchase();
            Click(subscription, "ButtonSubscribe");
            Assert.Same(habits, Visible());
            // The purchase's transaction date is the base for the expiry. Example: a purchase at
            // noon UTC expires 40 days later at noon UTC.
            DateTime bought = Billing.GetPurchasesAsync(ItemType.Subscription).Result.Single().TransactionDateUtc;
            Assert.Equal(bought.AddDays(40), User.SubscriptionExpires);
            // The server returns the expiry in local time, and the comparison allows one second of
            // difference.
            Assert.Equal(bought.AddDays(40).ToLocalTime(), Server("users/details").GetProperty("SubscriptionExpires").GetDateTime(), TimeSpan.FromSeconds(1));
            AddOn(habits);
            // Once subscribed, Add opens the habit page modally instead of the subscription page.
            Assert.IsType<HabitPage>(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack[0]);
        }

        [Theory]
        [InlineData(null, null)] // nothing bought
        [InlineData(10, 30)] // bought 10 days ago: 40 days from the purchase
        [InlineData(41, null)] // a purchase over 40 days old has run out
        public void RestorePurchasesTakesAStorePurchaseOfTheLast40Days(int? boughtDaysAgo, int? daysLeft)
        {
            StartAsNewUser();
            Billing.Reset();
            if (boughtDaysAgo.HasValue)
            {
                Buy(DateTime.UtcNow.AddDays(-boughtDaysAgo.Value));
            }
            OpenTab("More");

            Tap(Text<Label>(Visible(), "Restore Purchases"));

            Assert.Equal(daysLeft.HasValue ? "Purchases restored successfully." : "No purchases found to restore.", LastDialog.Message);
            // Days left are rounded to whole days, and there is no value when no expiry was set.
            Assert.Equal(daysLeft, User.SubscriptionExpires.HasValue ? (int?)Math.Round((User.SubscriptionExpires.Value - DateTime.UtcNow).TotalDays) : null);
        }

        [Theory]
        [InlineData(3, 5, 35)] // runs out in 3 days, renewed 5 days ago: 40 days from the renewal
        [InlineData(3, 41, 3)] // the last purchase is too old to renew
        [InlineData(10, 5, 10)] // not yet within the last 7 days: not checked
        public void TheTodayListRenewsASubscriptionThatRunsOutWithinAWeek(int expiresInDays, int boughtDaysAgo, int daysLeft)
        {
            StartAsNewUser();
            Billing.Reset();
            UserModel user = User;
            user.SubscriptionExpires = DateTime.UtcNow.AddDays(expiresInDays);
            App.Database.UserUpdate(user);
            Buy(DateTime.UtcNow.AddDays(-boughtDaysAgo));

            // Restart relaunches the app, and the renewal check runs on this start.
            Restart();

            // The test waits until the expiry is within 0.1 of a day of the target. The pause
            // after that gives any later write time to land before the exact check.
            Until(() => Math.Abs((User.SubscriptionExpires.Value - DateTime.UtcNow).TotalDays - daysLeft) < 0.1);
            Thread.Sleep(500);
            Assert.Equal(daysLeft, Math.Round((User.SubscriptionExpires.Value - DateTime.UtcNow).TotalDays));
            // The server gets an expiry only in the renewed case. Otherwise it keeps the null that
            // a new user starts with.
            Assert.Equal(daysLeft == 35 ? JsonValueKind.String : JsonValueKind.Null, Server("users/details").GetProperty("SubscriptionExpires").ValueKind);
        }

        [Theory]
        [InlineData("2.0", 8, 1)]
        [InlineData("2.0", 6, 0)] // asked less than 7 days ago
        [InlineData("1.0", 8, 0)] // the store has this version
        public void OnResumeAsksOnceAWeekToUpdateToANewerStoreVersion(string storeVersion, int lastAskedDaysAgo, int asked)
        {
            StartAsNewUser();
            LatestVersionStandIn store = (LatestVersionStandIn)CrossLatestVersion.Current;
            // The counter isn't reset between tests, so the count is taken relative to this
            // starting value.
            int opened = store.OpenAppInStoreCount;
            store.StoreVersion = storeVersion;
            try
            {
                UserModel user = User;
                user.SettingLastAskedToUpdate = DateTime.Now.AddDays(-lastAskedDaysAgo);
                App.Database.UserUpdate(user);
                ClearDialogs();
                // "Yes" accepts the prompt, which opens the store, so OpenAppInStoreCount counts
                // the prompts that were accepted.
                Answer("Yes");

                FormsAppCompatActivity activity = (FormsAppCompatActivity)Launcher.Current;
                activity.OnPause();
                activity.OnResume();
                Settle();
                // A second resume must not ask again, because the first prompt records when it was
                // shown. The expected count stays 1 or 0 across two resumes.
                activity.OnPause();
                activity.OnResume();
                Settle();

                Assert.Equal(asked, DialogsShown.Count(d => d.Title == "New Version"));
                Assert.Equal(asked, store.OpenAppInStoreCount - opened);
            }
            finally
            {
                // The store version goes back to the installed one, so later tests see no newer
                // version.
                store.StoreVersion = store.InstalledVersion;
            }
        }

        static BillingStandIn Billing
        {
            get { return (BillingStandIn)CrossInAppBilling.Current; }
        }

        /// <summary>
        /// Records a purchased monthly subscription at the given time. A fresh Guid keeps each
        /// purchase distinct.
        /// </summary>
        static void Buy(DateTime when)
        {
            Billing.AddPurchase(new InAppBillingPurchase { ProductId = AppConstants.MonthlySubscriptionName(), Id = Guid.NewGuid().ToString(), TransactionDateUtc = when, State = PurchaseState.Purchased });
        }

        static HabitModel AddHabit(string name)
        {
            // The habit is written straight to the database for the current user, so no page is
            // involved.
            return App.Database.HabitAdd(new HabitModel { Name = name, Complete = true, UserID = User.UserID });
        }

        static void AddOn(Page page)
        {
            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "Add")).Activate();
            Settle();
        }

        /// <summary>
        /// More → "Backup &amp; Restore", on Azurite's `backups` container.
        /// </summary>
        static BackupRestoreViewModel OpenBackups()
        {
            UseBlobStorage();
            OpenTab("More");
            Tap(Text<Label>(Visible(), "Backup & Restore"));
            // The assertions check both the page type and its binding context before the view
            // model is returned.
            return Assert.IsType<BackupRestoreViewModel>(Assert.IsType<BackupRestorePage>(Visible()).BindingContext);
        }

        static CloudBlobContainer Container()
        {
            // A new client and container reference are built on each call from BlobConnection.
            return CloudStorageAccount.Parse(BlobConnection).CreateCloudBlobClient().GetContainerReference("backups");
        }

        static JsonElement Server(string call)
        {
            UserModel user = User;
            using (HttpClient client = new HttpClient())
            {
                string json = client.GetStringAsync(ApiUrl + call + "?userid=" + user.UserID + "&token=" + user.Token).Result;
                // Clone gives an element that doesn't depend on the parsed document, so it stays
                // usable after the method returns.
                return JsonDocument.Parse(json).RootElement.Clone();
            }
        }

        static T Text<T>(Element root, string text) where T : Element
        {
            // Only a Label or a Button can match, so any other T never finds a control. The first
            // match in tree order wins.
            T found = All(root).OfType<T>().FirstOrDefault(n => (n as Label)?.Text == text || (n as Button)?.Text == text);
            Assert.True(found != null, "No \"" + text + "\" on " + root);
            return found;
        }

        static IEnumerable<Element> All(Element root)
        {
            // Yields the root first, then each logical child's subtree in turn (pre-order). Every
            // level is walked.
            return new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(All));
        }
    }
}
