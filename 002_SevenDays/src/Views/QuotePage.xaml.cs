/*
 * Shows one quote on a modal page. The constructor stores an ID and an optional preloaded quote,
 * then picks the top padding from the screen height. Each time the page appears it fetches the
 * quote from the API if none is held yet, then fills in the text, person, photo and heart icon.
 * Tapping the heart flips the icon and sends the new like state to the API. When the page was
 * opened from a list, it also stores the ID and state on the App object so that list can update
 * without a refresh. The sales link opens in the browser, and the close button pops the modal.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

using SevenDays.Helpers;
using SevenDays.Models;

namespace SevenDays.Views
{
    public partial class QuotePage : ContentPage
    {
        /// <summary>
        /// Used for the API fetch and the App globals, while the like call sends Quote.QuoteID
        /// instead.
        /// </summary>
        private int QuoteID;
        /// <summary>
        /// Null unless passed in; once LoadQuote fills it, later appearances reuse it.
        /// </summary>
        private QuoteModel Quote;
        private bool LoadedFromList;

        public QuotePage(int quoteID, QuoteModel quote, bool loadedFromList = false)
        {
            InitializeComponent ();

            this.QuoteID = quoteID;
            this.Quote = quote;
            this.LoadedFromList = loadedFromList;

            //Responsive adjustment
            if(DeviceDisplay.MainDisplayInfo.Height >= 1500)
            {
                // Displays 1500 or more pixels tall get 64 top padding; shorter ones get 6.
                this.StackLayoutPaddingDynamic.Padding = new Thickness(20, 64, 20, 50);
            }
            else
            {
                this.StackLayoutPaddingDynamic.Padding = new Thickness(20, 6, 20, 50);
            }
            
        }

        /// <summary>
        /// Runs on every appearance, for example after returning from the browser; being async
        /// void, errors must be caught here to reach the alert.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (GeneralHelper.HasInternetAccess())
                {
                    await LoadQuote(QuoteID, Quote);
                }
                else
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                }
            }
            catch (Exception error)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(error, null), "Close");
            }

        }

        private async Task LoadQuote(int quoteID, QuoteModel quote)
        {
            // The field is tested rather than the parameter, so a quote fetched earlier is not
            // requested again.
            if (Quote == null)
            {
                Quote = await APIHelper.QuoteDetails(quoteID);
            }

            LabelQuote.Text = "\"" + Quote.Quote +  "\"";
            LabelPerson.Text = Quote.Person;
            ImagePerson.Source = Quote.PhotoURL;

            // Any value in Liked, true or false, gives the full heart; only null gives the empty
            // one.
            if(!Quote.Liked.HasValue)
            {
                ImageLike.Source = "heartempty.png";
            }
            else
            {
                ImageLike.Source = "heartfull.png";
            }
        }

        async void OpenURL(object sender, EventArgs e)
        {
            try
            {
                if(GeneralHelper.HasInternetAccess())
                {
                    // Logging happens only when online, but the browser opens either way.
                    await GeneralHelper.Logs("300|" + Quote.Person);
                }

                await Browser.OpenAsync(Quote.SalesLink, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception error)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(error, null), "Close");
            }
        }

        async void Like_Tapped(object sender, EventArgs e)
        {
            if (GeneralHelper.HasInternetAccess())
            {
                bool liked = false;
                // The current state is read back from the icon's source string, so the toggle
                // follows what the user sees.
                if (ImageLike.Source.ToString().Contains("heartempty"))
                {
                    liked = true;
                    ImageLike.Source = "heartfull.png";
                }
                else
                {
                    liked = false;
                    ImageLike.Source = "heartempty.png";
                }

                //Helps with the communication between the "Home" and "Quote" pages, so there may be there is no need to refresh the "Home" page for the user to see the updated like on the quote
                //Only does this if current quote detail page was reached through the Favorites/Liked quote list
                if (this.LoadedFromList)
                {
                    ((App)App.Current).GlobalQuoteID = QuoteID;
                    ((App)App.Current).GlobalQuoteLiked = liked;
                }

                // The icon and globals change before this call, so the screen updates before the
                // server answers.
                await APIHelper.QuoteLike(Quote.QuoteID, liked);
            }
            else
            {
                await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
            }
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The pop is not awaited, so only errors thrown synchronously reach the catch.
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception error)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(error, null), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
