using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class GoalsPage : ContentPage
    {
        public GoalsPage()
        {
            // Builds the XAML tree; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
