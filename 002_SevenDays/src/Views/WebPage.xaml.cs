/*
 * Shows a modal page titled by the constructor argument whose web view, each time the page
 * appears, renders documents 1 and 2 from the API joined into one HTML string. Any failure while
 * loading is logged and shown in an alert, and the close button pops the modal.
 */
namespace SevenDays.Views
{
    using SevenDays.Helpers;
    using SevenDays.Models;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        public WebPage(string pageName)
        {
            InitializeComponent();

            LabelModalTitle.Text = pageName;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so both documents are fetched again each time the page is
            // shown.
            await LoadTerms();
        }

        private async Task LoadTerms()
        {
            try
            {
                DocumentModel terms = await APIHelper.DocumentGet(1);
                // The awaits are sequential, so document 2 is requested only after document 1
                // arrives.
                DocumentModel cookies = await APIHelper.DocumentGet(2);

                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                // The two line breaks put a visible gap between the documents.
                htmlSource.Html = terms.Document + "<br /><br />" + cookies.Document;
                WebViewPage.Source = htmlSource;
            }
            catch (Exception error)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(error), "Close");
            }
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception error)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(error), "Close");
            }

        }
    }
}
