/*
 * Xamarin.Forms page that creates its own view model, binds to it, and tells it each time the page
 * appears.
 */
using SevenDays.ViewModels;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class StatisticsHabitCompletionPage : ContentPage
    {
        StatisticsHabitCompletionViewModel _viewModel;

        public StatisticsHabitCompletionPage()
        {
            InitializeComponent();
            // Both the field and the BindingContext hold the same instance, so the OnAppearing
            // call reaches the bound view model.
            this.BindingContext = _viewModel = new StatisticsHabitCompletionViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}
