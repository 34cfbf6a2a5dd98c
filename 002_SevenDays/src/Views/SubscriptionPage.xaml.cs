/*
 * Shows a modal page offering a monthly in-app subscription. The store price loads when the page
 * appears, and the purchase runs when the subscribe button is tapped. LoadPrice and PurchaseItem
 * each connect to the billing service, make one store request and disconnect in a finally block,
 * returning false rather than throwing. On an exception they leave its text in PurchaseError,
 * which the calling code then logs against the current user's ID.
 */
using Plugin.InAppBilling;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPage : ContentPage
    {
        /// <summary>
        /// Holds the text of the last exception caught by LoadPrice or PurchaseItem. Only those
        /// catch blocks set it, so a false result from a failed connection leaves whatever an
        /// earlier call stored, or null.
        /// </summary>
        private string PurchaseError;

        public SubscriptionPage()
        {
            InitializeComponent();
            // iOS screens that are 1500 or more pixels high get 64 top padding; every other case
            // gets 20. Both cases use 20 at the sides and 50 at the bottom.
            if (DeviceDisplay.MainDisplayInfo.Height >= 1500 && Device.RuntimePlatform == "iOS")
            {
                //Dynamic resolution notch & bottom
                StackLayoutPaddingDynamic.Padding = new Thickness(20, 64, 20, 50);
            }
            else
            {
                //Dynamic resolution notch & bottom
                StackLayoutPaddingDynamic.Padding = new Thickness(20, 20, 20, 50);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Without internet the price load is skipped, so the labels keep the values set in
                // the page's markup.
                if (GeneralHelper.HasInternetAccess())
                {
                    //Load In App Purchase Pricing
                    if (await LoadPrice(AppConstants.MonthlySubscriptionName()) == false)
                    {
                        UserModel CurrUser = App.Database.UserGet();
                        // A false result is only logged here; the user sees no alert and the price
                        // labels stay as they were.
                        ErrorHelper.LogErrorNonException(PurchaseError, CurrUser.UserID);
                    }
                }
                else
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(e), "Close");
            }
        }

        public async Task<bool> LoadPrice(string productId)
        {//Load In App Purchase Pricing
            var billing = CrossInAppBilling.Current;
            UserModel CurrUser = App.Database.UserGet(); //HasInternetAccess established prior to calling this function.
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    return false;
                }

                var products = await billing.GetProductInfoAsync(ItemType.Subscription, AppConstants.MonthlySubscriptionName());
                // Each product overwrites the same labels, so if several are returned the last one
                // is what is shown.
                foreach (var product in products)
                {
                    LabelSubName.Text = "7 Days Monthly Subscription";
                    LabelSubPrice.Text = product.LocalizedPrice;
                    if (product.LocalizedPrice.Length > 1)
                    {
                        decimal sample;
                        // Drops the first character, taken as the currency symbol, and parses the
                        // rest. If parsing fails, sample stays 0 and the "was" price is hidden.
                        // For "$4.99", "4.99" is parsed.
                        decimal.TryParse(product.LocalizedPrice.Substring(1, product.LocalizedPrice.Length - 1), out sample); //$xx.xx
                        if (sample > 0)
                        {
                            // The "was" price is four times the real one: 4.99 times 4 gives
                            // 19.96, shown as "  $19.96" with the leading symbol put back.
                            decimal was = sample * 4;
                            was = decimal.Round(was, 2, MidpointRounding.AwayFromZero);
                            LabelWasPrice.Text = "  " + product.LocalizedPrice.Substring(0, 1) + was.ToString();
                            LabelWasPrice.IsVisible = true;
                        }
                        else
                        {
                            LabelWasPrice.IsVisible = false;
                        }
                    }
                    else
                    {
                        LabelWasPrice.IsVisible = false;
                    }
                }

                return true;
            }
            catch (Exception exPurchase)
            {
                PurchaseError = exPurchase.ToString();
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the early return after a failed
                // connection.
                await billing.DisconnectAsync();
            }

        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false; //for performance tracking, ignore compiler warning.
            }
        }

        public async Task<bool> PurchaseItem(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;
            UserModel user = App.Database.UserGet(); //for purchase details
            try
            {
                // Checked here as well as in the button handler, so a direct call without
                // connectivity shows the alert and returns false before connecting.
                if (GeneralHelper.HasInternetAccess() == false)
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return false;
                }

                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    return false;
                }

                //Try to purchase the item
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription);
                // A null result returns false without setting PurchaseError.
                if (purchase == null)
                {
                    //Not purchased
                    return false;
                }

                //Check purchase state, user purchased or not=======================================
                if (purchase.State == PurchaseState.Purchased)
                {
                    PurchaseModel PurchaseData = PaymentHelper.InAppPurchaseToModel(purchase, user.UserID);
                    // The expiry is counted from the store's UTC transaction time, not from the
                    // device clock.
                    user.SubscriptionExpires = purchase.TransactionDateUtc.AddDays(40); //just to be sure
                    App.Database.UserUpdate(user);
                    // The local user is saved before the server upsert, so if the upsert throws,
                    // the catch returns false while the new expiry is already stored.
                    await APIHelper.UserPurchaseUpsert(PurchaseData);
                    return true;
                }
                // Any state other than Purchased returns false without touching the user record.
                return false;
            }
            catch (Exception ex)
            {
                PurchaseError = ex.ToString();
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        private async void ButtonSubscribe_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                // Both buttons stay disabled for the whole purchase, so a second tap or a close
                // cannot overlap it. The finally block turns them back on.
                ButtonsOnOff(false);
                if (GeneralHelper.HasInternetAccess())
                {
                    if (await PurchaseItem(AppConstants.MonthlySubscriptionName(),null))
                    {
                        // Only a completed purchase closes the modal; every other outcome keeps
                        // the page open.
                        await Shell.Current.Navigation.PopModalAsync();
                    }
                    else
                    {
                        UserModel CurrUser = App.Database.UserGet();
                        // Whatever PurchaseError currently holds is logged before the generic
                        // retry message is shown.
                        ErrorHelper.LogErrorNonException(PurchaseError, CurrUser.UserID);
                        await DisplayAlert("7 Days", "Your purchase was not completed. Please try again.", "Close");
                    }
                }
                else
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false; //for performance tracking, ignore compiler warning.
                ButtonsOnOff(true);
            }
        }

        private void ButtonsOnOff(bool on)
        {
            ButtonCircleClose.IsEnabled = on;
            ButtonSubscribe.IsEnabled = on;
        }

    }
}
