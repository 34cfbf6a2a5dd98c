/*
 * The app's Shell: the constructor loads its XAML, then registers string routes so that Shell
 * navigation can open these pages by name.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using SevenDays.Views;

namespace SevenDays
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Each route string must match the name used when navigating, or Shell cannot resolve
            // the page.
            Routing.RegisterRoute("HabitsPage", typeof(HabitsPage));
            Routing.RegisterRoute("HabitPage", typeof(HabitPage));

            Routing.RegisterRoute("ColourPage", typeof(ColourPage));
            Routing.RegisterRoute("FrequencyPage", typeof(FrequencyPage));
            Routing.RegisterRoute("GoalsPage", typeof(GoalsPage));

            Routing.RegisterRoute("FriendsPage", typeof(FriendsPage));
        }
    }
}
