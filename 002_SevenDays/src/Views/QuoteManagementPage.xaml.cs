/*
 * Code-behind for a page where the user sets a quote reminder and searches quotes through a
 * QuoteManagementViewModel bound as its context. Toggling the reminder switch and leaving the time
 * picker both call SaveReminder, which sends the on/off option plus hour and minute through
 * APIHelper. A search replaces the view model's Quotes collection with the API results. Each
 * handler shows the logged error in an alert on failure and clears IsBusy afterwards.
 */
using SevenDays.ViewModels;
using SevenDays.Models;
using Xamarin.Forms;
using SevenDays.Helpers;
using System;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SevenDays.Views
{
    public partial class QuoteManagementPage : ContentPage
    {
        private QuoteManagementViewModel _viewModel;

        public QuoteManagementPage ()
		{
			InitializeComponent ();
            // The same instance is kept in _viewModel so the handlers can read its _loaded flag
            // and refill its Quotes collection.
            this.BindingContext = _viewModel = new QuoteManagementViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        private async void Switch_Toggled (object sender, ToggledEventArgs e)
        {
            try
            {
                await SaveReminder();
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private async Task SaveReminder()
        {
            // Nothing is sent until the view model's _loaded flag is set, so control events raised
            // before then never reach the API.
            if (!_viewModel._loaded)
            {
                return;
            }

            // Option 1 means the switch is on and 2 means off; for example, switch off at 07:30
            // sends (2, 7, 30).
            int reminderOption = 1;
            if (!SwitchReminder.IsToggled)
            {
                reminderOption = 2;
            }

            await APIHelper.QuoteReminderDetailsUpsert(reminderOption, TimePickerTime.Time.Hours, TimePickerTime.Time.Minutes);
        }

        private async  void TimePickerTime_Unfocused (object sender, FocusEventArgs e)
        {
            try
            {
                await SaveReminder();
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // The trimmed text must have at least 3 characters; "  ab " trims to "ab" and
                // shows the Invalid Search alert instead of calling the API.
                if (!string.IsNullOrWhiteSpace(SearchBarQuote.Text) && SearchBarQuote.Text.Trim().Length >= 3)
                {
                    List<QuoteModel> output = await APIHelper.QuoteSearch(SearchBarQuote.Text.Trim());

                    // The list is cleared only after the search returns, so a throwing call leaves
                    // the previous results shown.
                    _viewModel.Quotes.Clear();

                    foreach (var item in output)
                    {
                        // General quotes get a green side bar and all other types blue, bound
                        // through QuoteTypeColour, as in the view model's list.
                        if (item.QuoteType == (int)QuoteType.General)
                        {
                            item.QuoteTypeColour = "#5BC236";
                        }
                        else
                        {
                            item.QuoteTypeColour = "#2196F3";
                        }

                        _viewModel.Quotes.Add(item);
                    }
                }
                else
                {
                    await DisplayAlert("Invalid Search", "Please enter 3 or more characters and try again.", "Close");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                // Runs whether the search succeeded, was rejected as too short or threw.
                this.IsBusy = false;
    }
        }
    }
}
