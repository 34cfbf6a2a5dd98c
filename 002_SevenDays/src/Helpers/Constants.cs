/*
 * Provides fixed lookup data for the app: a System.Drawing colour for each habit colour ID, and
 * the list of habit frequencies offered for selection. Both methods build a new result on every
 * call. Only the Daily and Weekly frequencies lead to calendar entries in CalendarHelper.
 */
using SevenDays.Models;
using System.Collections.Generic;
using System.Drawing;

namespace SevenDays.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// IDs 1 to 20 each map to a fixed RGB colour, and the order of the cases does not matter.
        /// Any other ID, including 0 or a negative number, falls back to Color.FromArgb(255, 255,
        /// 255). Returns a System.Drawing.Color, not a Xamarin.Forms colour.
        /// </summary>
        public static Color ColourListColour(int colourID)
        {
            switch (colourID)
            {
                case 13:
                    return Color.FromArgb(0, 0, 0);
                case 1:
                    return Color.FromArgb(255, 59, 48);
                case 2:
                    return Color.FromArgb(255, 149, 0);
                case 3:
                    return Color.FromArgb(255, 204, 0);
                case 4:
                    return Color.FromArgb(4, 222, 113);
                case 5:
                    return Color.FromArgb(102, 212, 207);
                case 6:
                    return Color.FromArgb(0, 180, 255);
                case 7:
                    return Color.FromArgb(32, 148, 250);
                case 8:
                    return Color.FromArgb(120, 122, 255);
                case 9:
                    return Color.FromArgb(191, 90, 242);
                case 10:
                    return Color.FromArgb(250, 17, 79);
                case 11:
                    return Color.FromArgb(172, 142, 104);
                case 12:
                    return Color.FromArgb(155, 160, 170);
                case 14:
                    return Color.FromArgb(86, 112, 137);
                case 15:
                    return Color.FromArgb(52, 73, 94);
                case 16:
                    return Color.FromArgb(211, 84, 0);
                case 17:
                    return Color.FromArgb(22, 160, 133);
                case 18:
                    return Color.FromArgb(66, 84, 188);
                case 19:
                    return Color.FromArgb(252, 186, 252);
                case 20:
                    return Color.FromArgb(165, 42, 42);
                default:
                    return Color.FromArgb(255, 255, 255);
            }
        }

        /// <summary>
        /// Returns a new list each time, so a caller can change it without affecting other callers.
        /// The IDs come from SevenDaysConstants.FrequencyList, the same values that CalendarHelper
        /// compares against.
        /// </summary>
        public static List<FrequencyModel> FrequencyList()
        {
            return new List<FrequencyModel>()
            {
                new FrequencyModel() { FrequencyID = (int)SevenDaysConstants.FrequencyList.Daily, Name = "Daily" },
                new FrequencyModel() { FrequencyID = (int)SevenDaysConstants.FrequencyList.Weekly, Name = "Weekly" },
                new FrequencyModel() { FrequencyID = (int)SevenDaysConstants.FrequencyList.Monthly, Name = "Monthly" },
                new FrequencyModel() { FrequencyID = (int)SevenDaysConstants.FrequencyList.Yearly, Name = "Yearly" }
            };
        }
    }
}
