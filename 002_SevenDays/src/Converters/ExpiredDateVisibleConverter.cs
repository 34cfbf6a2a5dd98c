/*
 * Flags a date as expired for display: true only when it is set and earlier than today.
 */
using System;
using Xamarin.Forms;

namespace SevenDays.Converters
{
    public class ExpiredDateVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Midnight of the current local day; e.g. a value of yesterday at 23:59 counts as
            // expired, while today at 00:00 does not.
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            if (((DateTime?)value) == null || (DateTime)value >= now)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
