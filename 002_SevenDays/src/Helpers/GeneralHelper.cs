using System;
using System.Collections.Generic;
using System.Linq;
using SevenDays.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class GeneralHelper
    {
        /// <summary>
        /// Add item to a string delimited with another string. Usually for CSVs
        /// </summary>
        /// <param name="original"></param>
        /// <param name="add"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public static string AddToDelimitedString(string original, string add, string delimiter)
        {
            // The delimiter is only added when there is existing text, so the first item has no
            // leading delimiter. A null original becomes just the added text.
            if (original?.Length > 0)
            {
                original = original + delimiter;
            }

            original = original + add;

            return original;
        }

        /// <summary>
        /// Calculate a decimal percentage, will return a int rounded, or the default
        /// </summary>
        /// <param name="section"></param>
        /// <param name="full"></param>
        /// <param name="defaultReturn"></param>
        /// <returns></returns>
        public static int CalcPercentageInt(decimal section, decimal full, int defaultReturn = 0)
        {
            var results = defaultReturn;
            // Zero or negative values return the default, which also avoids division by zero.
            if (section > 0 && full > 0)
            {
                // Example: 3 of 7 gives 42.857…, rounded to 43. Math.Round on a decimal uses
                // banker's rounding, so 12.5 gives 12.
                results = Convert.ToInt32(Math.Round(section / full *
                                                     100));
            }

            return results;
        }
        
        /// <summary>
        /// Update the image control showing a tick, helps with contextual settings
        /// </summary>
        /// <param name="i"></param>
        public static void SetTickIcon(Image i, string iconName)
        {
            // Only set the source if it isn't already the icon
            if (!i.Source.ToString().Contains(iconName))
            {
                i.Source = iconName;
            }
        }

        public static bool HasInternetAccess()
        {
            // Any exception from the connectivity query is treated as no access.
            try
            {
                var networkAccess = Connectivity.NetworkAccess;
                if (networkAccess == NetworkAccess.Internet)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Input is 'actionID|notes' pairs separated by commas, so notes cannot contain commas or
        /// pipes. An item without a pipe or with a non-numeric id throws, and the whole batch is
        /// dropped with false.
        /// </summary>
        public static async Task<bool> Logs(string actionsAndNotes)
        {
            // Format 'actionID|notes','actionID|notes' etc
            try
            {
                // Get the logged in user
                var user = App.Database.UserGet();

                var logs = new List<LogModel>();

                // Split
                var splitActionsAndNotes = actionsAndNotes.Split(',').ToList();
                // Stays null when no user exists or the id is not positive, so logs are sent
                // anonymously.
                long? userID = null;

                if (user != null)
                {
                    if (user.UserID > 0)
                    {
                        userID = user.UserID;
                    }
                }

                foreach (var inpt in splitActionsAndNotes)
                {
                    var splitActionIDAndNotes = inpt.Split('|').ToList();

                    var log = new LogModel
                    {
                        ActionID = Convert.ToInt32(splitActionIDAndNotes[0]),
                        UserID = userID,
                        Logged = DateTime.Now,
                        Notes = splitActionIDAndNotes[1] // Can be empty
                    };

                    // 100 char limit
                    if (!string.IsNullOrWhiteSpace(log.Notes) && log.Notes.Length > 100)
                    {
                        // Cuts notes to the 100-character limit.
                        log.Notes = log.Notes.Substring(0, 100);
                    }

                    logs.Add(log);
                }

                // Send the log object to the API
                await APIHelper.LogsInsert(logs);

                // True only means the insert call returned without throwing.
                return true;
            }
            catch
            {
                // Log failures are ignored
                return false;
            }
        }

        /// <summary>
        /// Returns the timezone offset for the current user
        ///
        /// Only offsets for hours, ignores minutes. Half and 1/4 hour timezones 
        /// are rounded to the nearest hour
        /// </summary>
        /// <returns></returns>
        public static int CurrentTimeHoursOffset()
        {
            // Don't fail
            try
            {
                // Taking two separate clock readings can differ by milliseconds; rounding to whole
                // hours absorbs this. Example: +5:30 is 330 minutes, 5.5 hours, which rounds to 6
                // under banker's rounding.
                var timeDifference = DateTime.Now - DateTime.UtcNow;

                decimal minutes = (decimal)timeDifference.TotalMinutes;
                return (int)Math.Round(minutes / 60);
            }
            catch
            {
                return 0;
            }
        }

        public static string CountryName(int countryID)
        {
            // Throws if the country id is not in the list.
            return App.Database.CountryGetList().Where(n => n.CountryID == countryID)
                .FirstOrDefault().Name;
        }

        public static int DeviceID()
        {
            // Don't fail
            try
            {
                // 1 for iOS, 2 for Android, 0 for any other platform or on error.
                if (Device.RuntimePlatform == "iOS")
                {
                    return 1;
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    return 2;
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public static string IntPostfix(int num)
        {
            var c = num.ToString();
            // The 11, 12 and 13 endings must be checked before 1, 2 and 3. Example: 112 gives
            // "th", 21 gives "st".
            if (c.EndsWith("11")) { return "th"; }
            if (c.EndsWith("12")) { return "th"; }
            if (c.EndsWith("13")) { return "th"; }
            if (c.EndsWith("1")) { return "st"; }
            if (c.EndsWith("2")) { return "nd"; }
            if (c.EndsWith("3")) { return "rd"; }
            return "th";
        }
    }
}
