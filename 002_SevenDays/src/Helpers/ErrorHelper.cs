/*
 * Records errors by building an ErrorModel and sending it to APIHelper.LogError in the background,
 * but only when GeneralHelper reports internet access; otherwise nothing is recorded. Both public
 * methods return AppConstants.MsgDefaultError for the caller to show, whether or not the send
 * happens. The user is taken from the argument, falling back to the stored user, and the source
 * text describes the app version, platform and device.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class ErrorHelper
    {
        /// <summary>
        /// Keeps the full ex.ToString(), including the stack trace, and leaves FriendlyError blank.
        /// </summary>
        public static string LogError(Exception ex, long? userID = null)
        {
            var _error = new ErrorModel()
            {
                Source = ErrorSource(),
                Exception = ex.ToString(),
                FriendlyError = "",
                UserID = UserIDCheck(userID)
            };

            if (GeneralHelper.HasInternetAccess())
            {
                // The task is discarded, so the caller does not wait for the send and does not see
                // whether it succeeds.
                _ = Task.Run(async () => { return await APIHelper.LogError(_error); });
            }

            return AppConstants.MsgDefaultError;
        }

        /// <summary>
        /// For messages without an exception, the same text goes into both Exception and
        /// FriendlyError.
        /// </summary>
        public static string LogErrorNonException(string error, long? userID = null)
        {
            var _error = new ErrorModel()
            {
                Source = ErrorSource(),
                Exception = error,
                FriendlyError = error,
                UserID = UserIDCheck(userID)
            };

            if (GeneralHelper.HasInternetAccess())
            {
                _ = Task.Run(async () => { return await APIHelper.LogError(_error); });
            }

            return AppConstants.MsgDefaultError;
        }

        /// <summary>
        /// Uses the given ID only when it is positive. Otherwise it uses the stored user's ID if
        /// that is positive, and returns null when neither is available.
        /// </summary>
        static long? UserIDCheck(long? userID)
        {
            if (userID != null && userID > 0)
            {
                return userID;
            }

            var _user = App.Database.UserGet();

            if (_user != null && _user.UserID > 0)
            {
                return _user.UserID;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a pipe-separated description such as "XamarinApp | version | iOS | os version |
        /// Physical Device | ...", leaving out any part that is blank or unknown.
        /// </summary>
        static string ErrorSource()
        {
            string source = "XamarinApp";

            try
            {
                source += " | " + DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    source += " | iOS";
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    source += " | Android";
                }

                string platformVersion = DeviceInfo.VersionString;
                if (!string.IsNullOrWhiteSpace(platformVersion)) { source += " | " + platformVersion; }

                if (DeviceInfo.DeviceType == DeviceType.Physical)
                {
                    source += " | Physical Device";
                }
                else if (DeviceInfo.DeviceType == DeviceType.Virtual)
                {
                    source += " | Virtual Device";
                }

                string deviceModel = DeviceInfo.Model;
                if (!string.IsNullOrWhiteSpace(deviceModel)) { source += " | " + deviceModel; }

                string deviceManufacturer = DeviceInfo.Manufacturer;
                if (!string.IsNullOrWhiteSpace(deviceManufacturer)) { source += " | " + deviceManufacturer; }

                string deviceName = DeviceInfo.Name;
                if (!string.IsNullOrWhiteSpace(deviceName)) { source += " | " + deviceName; }
            }
            catch
            {
                // Any exception while reading the version or device details resets the text to the
                // bare app tag, so a partly built description is never reported.
                source = "XamarinApp";
            }

            return source;
        }
    }
}
