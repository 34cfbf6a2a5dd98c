using System;
using SevenDays.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(AppVersionAndBuild_Android))]
namespace SevenDays.Droid
{
    public class AppVersionAndBuild_Android : IAppVersionAndBuild
    {
        public string GetVersionNumber()
        {
            Version version = typeof(AppVersionAndBuild_Android).Assembly.GetName().Version;
            return version == null ? "1.0" : version.ToString(2);
        }
    }
}
