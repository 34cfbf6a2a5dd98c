/*
 * Dismisses a modal guide page: the close button records in the local database that the goals
 * guide was seen, then pops the modal, showing any error in an alert.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideGoalsPage : ContentPage
    {
		public GuideGoalsPage ()
		{
			InitializeComponent ();
		}

		void ButtonCircleClose_Clicked(object sender, EventArgs e)
		{
			try
			{
                var user = App.Database.UserGet();
                user.SettingSeenGuideGoals = true;
                // The flag is saved before popping, so a failed read or update leaves the page
                // open and reports the error.
                App.Database.UserUpdate(user);

                Shell.Current.Navigation.PopModalAsync();
			}
			catch (Exception ex)
			{
				DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
