using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SevenDays.Services;
using SevenDays.Views;
namespace SevenDays
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class App : Application
    {
        public App()
        {
            // InitializeComponent must run before MainPage is set, so resources declared in
            // App.xaml exist when the shell is built.
            InitializeComponent();
            // Registered before the shell is created so pages resolving the notification service
            // through DependencyService find it.
            DependencyService.Register<NotificationHubService>();
            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
