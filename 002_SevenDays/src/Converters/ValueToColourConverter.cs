/*
 * Turns an integer colour index into a colour through Constants.ColourListColour.
 */
using SevenDays.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SevenDays.Converters
{
    public class ValueToColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes to int, so null or non-int values throw before the lookup.
            return Constants.ColourListColour((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
