/*
 * Code-behind that builds the page from XAML, binds it to a new streak statistics view model, and
 * passes each appearance on to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SevenDays.ViewModels;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsHabitStreaksPage : ContentPage
    {
        private StatisticsHabitStreaksViewModel _viewModel;

        public StatisticsHabitStreaksPage()
        {
            InitializeComponent();

            // The field keeps this same instance so OnAppearing can reach it without casting
            // BindingContext.
            BindingContext = _viewModel = new StatisticsHabitStreaksViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs after the base handler, on every appearance.
            _viewModel.OnAppearing();
        }
    }
}
