/*
 * Runs the backup and restore screen. The list of backups comes from the server API, sorted newest
 * first and given relative labels. A new backup serializes local database tables to JSON, uploads
 * them as a uniquely named blob in the "backups" container and then registers that blob name
 * through the API. Delete removes the blob and then the API record. Restore downloads a blob,
 * checks that it belongs to the local user, asks for confirmation twice and hands the data to the
 * local database. The inherited IsBusy flag is set by loading, delete and restore, and those three
 * return early while it is set; IsRefreshing only drives the refresh indicator.
 */
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Shared.Protocol;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace SevenDays.ViewModels
{
    public class BackupRestoreViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only after a successful first load, so OnAppearing fetches the list once per view
        /// model; when offline it stays false and the next appearance tries again.
        /// </summary>
        bool _loaded = false;
        bool isRefreshing = false;

        public ObservableCollection<RestoreModel> Restores { get; set; }
        public Command OnRefreshCommand { get; set; }
        public Command LoadItemsCommand { get; }
        public Command<RestoreModel> ItemTapped { get; }
        public Command<RestoreModel> ItemTappedForDelete { get; }
        public Command OnNewBackupCommand { get; }

        /// <summary>
        /// Calls OnPropertyChanged directly instead of SetProperty, so it raises PropertyChanged on
        /// every assignment, even when the value does not change.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        /// <summary>
        /// Only wires commands; no data is fetched until OnAppearing or a refresh. LoadItemsCommand
        /// and OnRefreshCommand both end in ExecuteLoadItemsCommand, and OnRefreshCommand adds its
        /// own catch around it.
        /// </summary>
        public BackupRestoreViewModel()
        {
            Restores = new ObservableCollection<RestoreModel>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            ItemTapped = new Command<RestoreModel>(OnItemSelected);
            ItemTappedForDelete = new Command<RestoreModel>(OnItemSelectedForDelete);
            OnNewBackupCommand = new Command(OnNewBackup);
            OnRefreshCommand = new Command(RefreshTapped);
        }

        /// <summary>
        /// Loads only on the first appearance that finds a connection; later appearances keep the
        /// existing list until a refresh.
        /// </summary>
        public async void OnAppearing()
        {
            if (!_loaded)
            {
                var isConnected = GeneralHelper.HasInternetAccess();
                if (isConnected)
                {
                    await ExecuteLoadItemsCommand();
                    _loaded = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");

                }
            }
        }

        /// <summary>
        /// Rebuilds Restores from APIHelper.UserBackups, newest BackedUp first, and fills the two
        /// display labels on each model before adding it. Any exception is logged through
        /// ErrorHelper and shown as an alert instead of being rethrown.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                // IsRefreshing is not a guard: a pull sets it before the refresh command runs.
                if (IsBusy)
                    return;

                IsBusy = true;
                IsRefreshing = true;

                // Cleared before the fetch, so the list stays empty if the API call throws.
                Restores.Clear();

                var restores = (await APIHelper.UserBackups()).OrderByDescending(n => n.BackedUp).ToList();

                foreach (RestoreModel restore in restores)
                {
                    restore.BackupLabel = GetBackupLabel(restore.BackedUp);
                    // The absolute timestamp uses whatever format LanguageHelper supplies, next to
                    // the relative label from GetBackupLabel.
                    restore.BackedUpLabel = restore.BackedUp.ToString(LanguageHelper.DateTimeFormat());

                    Restores.Add(restore);
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                // Runs after success or a caught exception, so the refresh indicator always stops.
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        private async void RefreshTapped(object obj)
        {
            try
            {
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Compares calendar dates in local time, not elapsed hours. For example, a backup made at
        /// 23:00 two days back, labelled at 01:00 now, gives "Backup: 2 Days Ago" although only 26
        /// hours have passed.
        /// </summary>
        private string GetBackupLabel(DateTime date)
        {
            var label = "Backup: ";
            if (date.Year == DateTime.Now.Year &&
                date.Month == DateTime.Now.Month &&
                date.Day == DateTime.Now.Day)
            {
                label += "Today";
            }
            else if (date.Date == DateTime.Now.AddDays(-1).Date)
            {
                label += "Yesterday";
            }
            else
            {
                // Both sides are truncated to dates, so the time of day never changes the count.
                var days = (DateTime.Now.Date - date.Date).Days;

                label += days + " Days Ago";
            }
            return label;
        }

        /// <summary>
        /// Refuses to delete the newest backup, deletes the blob and then the server record, and
        /// removes the row from Restores only when the API reports success. If the API returns
        /// false, the blob is already deleted while the row stays listed and an alert is shown.
        /// </summary>
        async void OnItemSelectedForDelete(RestoreModel item)
        {
            try
            {
                if (item == null || IsBusy)
                    return;

                var isConnected = GeneralHelper.HasInternetAccess();
                if (!isConnected)
                {
                    await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                IsBusy = true;

                // Compares by BackupID rather than by reference, so the check also matches when
                // the tapped model is a different instance of the newest backup.
                RestoreModel recent = Restores.OrderByDescending(n => n.BackedUp).FirstOrDefault();
                if (recent.BackupID == item.BackupID)
                {
                    await Application.Current.MainPage.DisplayAlert("Backups", "You cannot delete your most recent backup.", "Close");
                    return;
                }

                string azureConnStr = AppConstants.AzureConnectionStringBlobBackups;
                var storage = CloudStorageAccount.Parse(azureConnStr);
                var blobClient = storage.CreateCloudBlobClient();
                // Uses the same container name as backup creation and restore, so BlobName
                // resolves to the blob that OnNewBackup uploaded.
                var blobContainer = blobClient.GetContainerReference("backups");

                var cloudBlockBlob = blobContainer.GetBlockBlobReference(item.BlobName);

                // DeleteIfExists answers false only when the blob is already gone, so the record
                // goes either way.
                await cloudBlockBlob.DeleteIfExistsAsync();
                var deletedResult = await APIHelper.UserBackupDelete(item.BackupID);
                if (deletedResult)
                {
                    Restores.Remove(item);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Backups", "Unable to delete backup. Please try again.", "Close");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The restore checks run in order: a connection, a backup within the last 24 hours, a
        /// warning confirmation, a download, the owner check and a second confirmation showing
        /// counts. Only then does App.Database.RestoreBackup run.
        /// </summary>
        async void OnItemSelected(RestoreModel item)
        {
            if (item == null || IsBusy)
                return;

            var isConnected = GeneralHelper.HasInternetAccess();
            if (!isConnected)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                return;
            }

            // Uses exact elapsed time, unlike the labels. A backup made 23 hours ago passes, but
            // one made 25 hours ago fails even when its label reads "Yesterday".
            var count = Restores.Where(n => n.BackedUp > DateTime.Now.AddDays(-1)).Count();
            if (count < 1)
            {
                await Application.Current.MainPage.DisplayAlert("Backup Required", "You must complete a backup within the last 24 hours before you can complete a restore.", "Close");
                IsBusy = false;
                return;
            }

            // The two-button DisplayAlert returns true only for "Restore Data".
            var restoreResult = await Application.Current.MainPage.DisplayAlert("Warning", "Restoring this backup will remove all data from your app and replace it with the data from this backup.", "Restore Data", "Cancel");
            if (!restoreResult)
            {
                IsBusy = false;
                return;
            }
            try
            {
                BackupModel backup = new BackupModel();
                string json;

                // The loading overlay is disposed at the end of this block, so it is gone before
                // the alerts that follow.
                using (UserDialogs.Instance.Loading("Downloading...", null, null, true, MaskType.Black))
                {
                    string azureConnStr = AppConstants.AzureConnectionStringBlobBackups;
                    var storage = CloudStorageAccount.Parse(azureConnStr);
                    var blobClient = storage.CreateCloudBlobClient();
                    var blobContainer = blobClient.GetContainerReference("backups");

                    var cloudBlockBlob = blobContainer.GetBlockBlobReference(item.BlobName);

                    // Reads the whole blob as text first and then deserializes it into a
                    // BackupModel.
                    using (var streamReader = new StreamReader(await cloudBlockBlob.OpenReadAsync()))
                    {
                        json = streamReader.ReadToEnd();
                    }
                    backup = JsonConvert.DeserializeObject<BackupModel>(json);
                }

                var user = App.Database.UserGet();
                // Stops the restore when the UserID inside the downloaded backup differs from the
                // local user's.
                if (backup.User.UserID != user.UserID)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Invalid backup file.", "Close");
                    return;
                }

                var message = "Backup contains:";
                // FriendGroups and MotivationMessages are included in the backup but are not
                // counted in this message.
                message += Environment.NewLine + backup.Goals.Count().ToString() + " goals";
                message += Environment.NewLine + backup.Habits.Count().ToString() + " habits";
                message += Environment.NewLine + backup.HabitReminders.Count().ToString() + " habit reminders";
                message += Environment.NewLine + backup.CalendarEntries.Count().ToString() + " completed habits";
                message += Environment.NewLine + backup.Groups.Count().ToString() + " categories";
                message += Environment.NewLine + "Would you like to continue?";

                var result = await Application.Current.MainPage.DisplayAlert("Backup", message, "Restore Data", "Cancel");
                if (result)
                {
                    var restore = 0;
                    using (UserDialogs.Instance.Loading("Restoring...", null, null, true, MaskType.Gradient))
                    {
                        restore = App.Database.RestoreBackup(backup);
                    }
                    // A return value of 1 counts as success; any other value shows the generic
                    // error.
                    if (restore == 1)
                    {
                        var app = (App)Xamarin.Forms.Application.Current;
                        // After a successful restore, sets the app-wide UpdateCalendar flag on the
                        // App instance.
                        app.UpdateCalendar = true;
                        await Application.Current.MainPage.DisplayAlert("Restore", "Restore completed successfully.", "Close");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Restore", "An error occurred. Please try again.", "Close");
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Requires a connection and a complete profile, takes a snapshot of the local tables,
        /// uploads it and registers the blob with the API, then reloads the list.
        /// </summary>
        async void OnNewBackup(object obj)
        {
            try
            {
                var isConnected = GeneralHelper.HasInternetAccess();
                if (!isConnected)
                {
                    await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                var user = App.Database.UserGet();

                var backup = new BackupModel();
                var unqBlobName = "";

                // First name, last name and email must all contain non-whitespace text.
                if (String.IsNullOrWhiteSpace(user.FirstName) || String.IsNullOrWhiteSpace(user.LastName) || String.IsNullOrWhiteSpace(user.Email))
                {
                    var profileResult = await Application.Current.MainPage.DisplayAlert("Profile Incomplete", "Before you can backup your data you must complete your basic profile information.", "Complete Profile", "Cancel");
                    if (profileResult)
                    {
                        // Opens the profile page modally and returns without backing up, so the
                        // user must start the backup again afterwards.
                        await Shell.Current.Navigation.PushModalAsync(new ProfileDetailsPage(false));

                    }
                    else
                    {
                        IsBusy = false;
                    }
                    return;
                }

                IsBusy = true;

                using (UserDialogs.Instance.Loading("Backing up...", null, null, true, MaskType.Black))
                {

                    backup.User = user;
                    backup.Habits = App.Database.HabitList();
                    backup.HabitReminders = App.Database.HabitReminderListAll();
                    backup.Groups = App.Database.GroupGetList();
                    // Covers calendar entries from the start of 2000 through ten years after the
                    // current time.
                    backup.CalendarEntries = App.Database.GetCalendarEntries(new DateTime(2000, 1, 1), DateTime.Now.AddYears(10));
                    backup.Goals = App.Database.GoalList();
                    backup.FriendGroups = App.Database.FriendGroupsList();
                    backup.MotivationMessages = App.Database.MotivationMessagesList();

                    // Connect to Azure
                    var azureConnStr = AppConstants.AzureConnectionStringBlobBackups;
                    var storage = CloudStorageAccount.Parse(azureConnStr);
                    var blobClient = storage.CreateCloudBlobClient();
                    var blobContainer = blobClient.GetContainerReference("backups");

                    // Save File
                    unqBlobName = user.UserID + "-" + Guid.NewGuid().ToString();
                    unqBlobName += ".json";

                    CloudBlockBlob blobRef = blobContainer.GetBlockBlobReference(unqBlobName);

                    await blobRef.DeleteIfExistsAsync();

                    // The JSON is encoded as UTF-8 in memory and uploaded from that stream.
                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(backup))))
                    {
                        await blobRef.UploadFromStreamAsync(ms);
                    }
                }

                // Registers the new blob with the API after the overlay closes; the returned value
                // is not inspected here.
                await APIHelper.UserBackupInsert(new RestoreModel { UserID = user.UserID, BlobName = unqBlobName });
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }

            // reload list
            await ExecuteLoadItemsCommand();
        }
    }
}
