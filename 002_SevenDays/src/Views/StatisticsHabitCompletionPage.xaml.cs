namespace SevenDays.Views {
    
    
    public partial class StatisticsHabitCompletionPage : global::Xamarin.Forms.ContentPage {
        
        private global::SevenDays.ViewModels.StatisticsHabitCompletionViewModel _viewModel;
        
        public StatisticsHabitCompletionPage() {
            this.InitializeComponent();
            // The page holds the view model it creates, so OnAppearing reaches the same instance
            // the XAML bindings read StatsModel from.
            this.BindingContext = _viewModel = new global::SevenDays.ViewModels.StatisticsHabitCompletionViewModel();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Called on every appearance, after the base call, so the view model can act each time
            // the page is shown.
            _viewModel.OnAppearing();
        }
    }
}
