/*
 * Pairs a XAML page with one view model, made in the constructor, and passes each page appearance
 * on to it.
 */
using SevenDays.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsHabitMetricsPage : ContentPage
    {
        StatisticsHabitMetricsViewModel _viewModel;

        public StatisticsHabitMetricsPage()
        {
            InitializeComponent();

            // The same instance is bound and kept, so OnAppearing reaches the object the XAML
            // bindings use.
            this.BindingContext = _viewModel = new StatisticsHabitMetricsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}
