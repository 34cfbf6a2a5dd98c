using Plugin.InAppBilling;
using Microcharts;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfImageEditor.XForms;

namespace SevenDays.Views
{
    public partial class WeekUpdatePage : ContentPage
    {
        private bool IsCurrentHabit(CalendarModel n)
        {
            return n.HabitID == _CalendarModel.HabitID;
        }
    }
}
