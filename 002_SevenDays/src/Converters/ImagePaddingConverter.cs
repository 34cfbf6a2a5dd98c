/*
 * Chooses a padding value for an image from its source text: 44 when the text starts with "http",
 * otherwise 50.
 */
using System;
using Xamarin.Forms;

namespace SevenDays.Converters
{
    public class ImagePaddingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Case-sensitive check on ToString(), so a null value throws.
            if (value.ToString().StartsWith("http"))
            {
                return 44;
            }
            else { return 50; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
