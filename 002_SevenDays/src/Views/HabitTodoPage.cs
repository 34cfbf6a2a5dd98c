/*
 * Binds habit to-dos to a view model it creates, forwards each page appearance to it, and scrolls
 * the list when messaged.
 */
namespace SevenDays.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using SevenDays.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HabitTodoPage : ContentPage
    {
        private HabitTodoViewModel _viewModel;

        public HabitTodoPage()
        {
            InitializeComponent();

            // The same instance is kept in a field so OnAppearing reaches the bound view model.
            BindingContext = _viewModel = new HabitTodoViewModel();

            MessagingCenter.Subscribe<object, object>(this, "HabitsTodoScrollTo", (sender, args) =>
            {
                try
                {
                    // The args become an item index, so 3 scrolls item 3 to the top without
                    // animation; -1 means no group, and any conversion or scroll failure is
                    // ignored.
                    CollectionViewHabitTodos.ScrollTo(Convert.ToInt32(args), -1, ScrollToPosition.Start, false);

                }
                catch
                {
                }
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
