/*
 * Binds the page to a HabitRemindersViewModel built around the given habit, then hands each
 * appearance of the page on to that view model's OnAppearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SevenDays.ViewModels;
using SevenDays.Models;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HabitRemindersPage : ContentPage
    {
        HabitRemindersViewModel _viewModel;

        public HabitRemindersPage(HabitModel habit)
        {
            InitializeComponent();

            // The same instance is kept in _viewModel so OnAppearing reaches the bound view model.
            BindingContext = _viewModel = new HabitRemindersViewModel()
            {
                Habit = habit
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
