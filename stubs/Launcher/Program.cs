// Stands in for the phone's home screen: starts the app's main activity with extras (key=value) and prints the page and dialogs it shows.
using System;
using Android.App;
using SevenDays;
using SevenDays.Helpers;

namespace SevenDays.Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ApplySettings();
            Android.App.Launcher.Start(args);
            Android.App.Launcher.WaitForIdle();
            Console.Write(Android.App.Launcher.Describe());
        }

        /// <summary>
        /// Points the app at the servers named by SEVENDAYS_API_URL, SEVENDAYS_BLOB_BACKUPS and
        /// SEVENDAYS_BLOB_IMAGES; each only when set.
        /// </summary>
        public static void ApplySettings()
        {
            string apiUrl = Environment.GetEnvironmentVariable("SEVENDAYS_API_URL");
            if (!string.IsNullOrEmpty(apiUrl))
            {
                APIEndPointHelper.apiUrl = apiUrl.EndsWith("/") ? apiUrl : apiUrl + "/";
            }
            string backups = Environment.GetEnvironmentVariable("SEVENDAYS_BLOB_BACKUPS");
            if (!string.IsNullOrEmpty(backups))
            {
                AppConstants.AzureConnectionStringBlobBackups = backups;
            }
            string images = Environment.GetEnvironmentVariable("SEVENDAYS_BLOB_IMAGES");
            if (!string.IsNullOrEmpty(images))
            {
                AppConstants.AzureConnectionStringBlobImages = images;
            }
        }
    }
}
