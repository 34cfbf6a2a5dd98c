using SevenDays.DataTemplateSelectors;
using SevenDays.ViewModels;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class GoalsPage : ContentPage
    {
        private GoalsViewModel _viewModel;

        public GoalsPage()
        {
            // Builds the XAML tree; named elements stay null until it runs.
            InitializeComponent();

            // The list rows are the code-built templates: month header, goal row and the
            // "Create My First Goal" card, one per GoalsDisplayModel.DisplayType.
            GoalsDataTemplateSelector selector = (GoalsDataTemplateSelector)Resources["GoalsSelector"];
            selector.GoalHeaderTemplate = CreateGroupHeaderTemplate();
            selector.GoalItemTemplate = new DataTemplate(LoadGoalItemTemplate);
            selector.NoGoalsCreatedTemplate = new DataTemplate(LoadNoGoalsCreatedTemplate);

            BindingContext = _viewModel = new GoalsViewModel();

            MessagingCenter.Subscribe<object, object>(this, "GoalsScrollTo", OnScrollToGoal);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
