/*
 * Backs a page listing quotes fetched through APIHelper, together with the user's reminder switch
 * and time. On the first appearance with internet access it loads the reminder settings and then
 * the quote list. Later appearances apply a like change passed back through the App's
 * GlobalQuoteID and GlobalQuoteLiked instead of reloading. Tapping a quote opens it in a modal
 * QuotePage, and errors are logged through ErrorHelper and shown in an alert.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class QuoteManagementViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays false until a load yields at least one quote, so until then each appearance
        /// retries the load and pending like changes are not applied.
        /// </summary>
        public bool _loaded = false;
        public bool reminderOn = false;
        public TimeSpan reminderTime;
       
        public ObservableCollection<QuoteModel> Quotes { get; set; }


        public Command<QuoteModel> ItemTapped { get; }
        public bool ReminderOn
        { get { return reminderOn; }
          set
            {
                SetProperty(ref reminderOn, value);
            }
        }
        public TimeSpan ReminderTime
        {
            get { return reminderTime; }
            set
            {
                SetProperty(ref reminderTime, value);
            }
        }

        public QuoteManagementViewModel()
        {
            Quotes = new ObservableCollection<QuoteModel>();
            ItemTapped = new Command<QuoteModel>(OnItemSelected);
        }

        /// <summary>
        /// Being async void, nothing can await it or catch its exceptions, so every failure is
        /// handled here and shown in an alert.
        /// </summary>
        public async void OnAppearing()
        {
            try
            {
                if (!_loaded)
                {
                    if (GeneralHelper.HasInternetAccess())
                    {
                        await LoadReminderSettings();

                        await ExecuteLoadItemsCommand();

                        // A loaded list always holds today's quote, so an empty one means the load
                        // failed and the next appearance tries again.
                        _loaded = Quotes.Count > 0;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    }
                }
                else
                {

                    // A pending like change is applied once, and clearing the ID afterwards stops
                    // the next appearance from applying it again.
                    if (((App)Application.Current).GlobalQuoteID.HasValue)
                    {
                        UpdateLiked(((App)Application.Current).GlobalQuoteID.Value, ((App)Application.Current).GlobalQuoteLiked);
                        ((App)Application.Current).GlobalQuoteID = null;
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
        /// Clears the list and refills it from QuoteTodayLiked, giving General quotes the green
        /// colour and every other type the blue one. A failure partway through keeps the quotes
        /// added so far.
        /// </summary>
        private async Task ExecuteLoadItemsCommand()
        {
            try
            {
                Quotes.Clear();

                foreach (QuoteModel q in await APIHelper.QuoteTodayLiked())
                {
                    if (q.QuoteType == (int)QuoteType.General)
                    {
                        q.QuoteTypeColour = "#5BC236";
                    }
                    else
                    {
                        q.QuoteTypeColour = "#2196F3";
                    }
                    Quotes.Add(q);
                }

                IsBusy = false;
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

        private async Task LoadReminderSettings()
        {
            // The call is made with three zeros, and a returned model with a UserID counts as an
            // existing reminder whose Hour and Minute give the time.
            var model = await APIHelper.QuoteReminderDetailsUpsert(0,0,0);

            if (model != null && model.UserID.HasValue)
            {
                ReminderOn = true;
                ReminderTime = new TimeSpan(model.Hour.Value, model.Minute.Value, 0);
            }
            else
            {
                ReminderOn = false;
                // With no saved reminder the switch is off and the time picker defaults to 8:00.
                ReminderTime = new TimeSpan(8, 0, 0);
            }
        }
        /// <summary>
        /// Taps are ignored for a null item or while IsBusy is set, and the finally block clears
        /// IsBusy whether navigation succeeds or fails.
        /// </summary>
        async void OnItemSelected(QuoteModel item)
        {
            if (item == null || IsBusy)
                return;

            if (!GeneralHelper.HasInternetAccess())
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                return;
            }

            try
            {

                await Shell.Current.Navigation.PushModalAsync(new QuotePage(item.QuoteID, item, true));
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
        /// Finds the first quote with the given ID. A General quote gets Liked set to the current
        /// UTC time or cleared, then is written back through the indexer so the collection raises a
        /// replace change and the list redraws that row. A Personal quote that is no longer liked
        /// is removed.
        /// </summary>
        private void UpdateLiked(int quoteID, bool liked)
        {
            try
            {
                foreach (QuoteModel n in Quotes)
                {
                    int i = Quotes.IndexOf(n);

                    if (n.QuoteID == quoteID)
                    {
                        if (n.QuoteType == (int)QuoteType.General)
                        {
                            if (liked)
                            {
                                n.Liked = DateTime.UtcNow;
                            }
                            else
                            {
                                n.Liked = null;
                            }

                            Quotes[i] = n;

                            // Each change ends the loop at once, so the foreach never moves on
                            // after the collection has been modified.
                            break;
                        }
                        if (n.QuoteType == (int)QuoteType.Personal &&
                            !liked)
                        {
                            Quotes.Remove(n);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }

        }

    }
}
