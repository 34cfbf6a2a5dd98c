using SevenDays.ViewModels;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class FriendsPage : ContentPage
    {
        private FriendsViewModel _viewModel;

        public FriendsPage()
        {
            InitializeComponent();

            // The code-built bindings and the row commands (through FriendsItemsPage) resolve
            // against this view model, so it must be the BindingContext.
            BindingContext = _viewModel = new FriendsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so the list reloads after a connect, disconnect or
            // settings change made on a page opened from here.
            _viewModel.OnAppearing();
        }

        /// <summary>
        /// Each use of the template builds a new StackLayout, so every row gets its own empty view
        /// rather than sharing one instance.
        /// </summary>
        private DataTemplate CreateEmptyTemplate()
        {
            // Zero height and a transparent background make the row take no space and show
            // nothing.
            return new DataTemplate(() => new StackLayout
            {
                HeightRequest = 0,
                BackgroundColor = Color.Transparent
            });
        }
    }
}
