/*
 * Creates a HabitsViewModel as the binding context and forwards each OnAppearing to it, so its
 * appearing logic runs every time the page is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SevenDays.ViewModels;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HabitsPage : ContentPage
    {
        private HabitsViewModel _viewModel;

        public HabitsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new HabitsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}
