using System.Globalization;

namespace SevenDays.Helpers
{
    public static class LanguageHelper
    {
        /// <summary>
        /// Short date pattern of the user's culture, for ToString and DatePicker.Format.
        /// </summary>
        public static string DateFormat()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }

        /// <summary>
        /// Short date and short time patterns of the user's culture.
        /// </summary>
        public static string DateTimeFormat()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        }

        /// <summary>
        /// The word "colour" as the app spells it, "Colour" when capitalised.
        /// </summary>
        public static string LngColour(bool capitalised = false)
        {
            return capitalised ? "Colour" : "colour";
        }
    }
}
