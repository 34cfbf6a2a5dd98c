// Stands in for the phone's home screen: starts the app's main activity with extras (key=value) and prints the page and dialogs it shows.
using System;
using Android.App;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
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
        /// Points the app at the servers named by SEVENDAYS_API_URL, SEVENDAYS_BLOB_BACKUPS,
        /// SEVENDAYS_BLOB_IMAGES and SEVENDAYS_PICTURE_URL; each only when set. The storage that a
        /// blob setting names gets its container as the storage account has it: `backups` private,
        /// `images` with public blob reads.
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
                CreateContainer(backups, "backups", BlobContainerPublicAccessType.Off);
            }
            string images = Environment.GetEnvironmentVariable("SEVENDAYS_BLOB_IMAGES");
            if (!string.IsNullOrEmpty(images))
            {
                AppConstants.AzureConnectionStringBlobImages = images;
                CreateContainer(images, "images", BlobContainerPublicAccessType.Blob);
            }
            string pictureUrl = Environment.GetEnvironmentVariable("SEVENDAYS_PICTURE_URL");
            if (!string.IsNullOrEmpty(pictureUrl))
            {
                AppConstants.UserPictureUrl = pictureUrl.EndsWith("/") ? pictureUrl : pictureUrl + "/";
            }
        }

        private static void CreateContainer(string connection, string name, BlobContainerPublicAccessType access)
        {
            CloudStorageAccount.Parse(connection).CreateCloudBlobClient().GetContainerReference(name).CreateIfNotExists(access);
        }
    }
}
