/*
 * Binding converter that reports whether a string is set: false for null, true otherwise,
 * including the empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SevenDays.Converters
{
    public class StringIsNullNegativeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast accepts only null or a string; other types throw InvalidCastException.
            if (((string)value) == null)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
