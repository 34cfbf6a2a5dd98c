// Stands in for Xamarin.Forms.Platform.Android's Forms.Init: installs the headless Forms platform for the shared code.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            // The idiom is always Phone; Android's Forms.Init chooses Tablet on wide screens.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            Dialogs.Subscribe();
            IsInitialized = true;
        }
    }
}
