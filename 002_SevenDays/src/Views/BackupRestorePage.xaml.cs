/*
 * Builds the backup and restore page, binds it to a view model it creates itself, and passes each
 * appearance of the page on to that view model.
 */
using SevenDays.ViewModels;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class BackupRestorePage : ContentPage
    {
        private BackupRestoreViewModel _viewModel;

        public BackupRestorePage()
        {
            InitializeComponent();

            // The field keeps the same instance as BindingContext, so OnAppearing reaches it
            // without a cast.
            BindingContext = _viewModel = new BackupRestoreViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}
