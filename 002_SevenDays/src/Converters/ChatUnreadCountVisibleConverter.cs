/*
 * Turns an integer unread count into a visibility flag: true only when the count is above zero.
 */
using System;
using Xamarin.Forms;

namespace SevenDays.Converters
{
    public class ChatUnreadCountVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes straight to int, so a null value or a boxed value of another type throws.
            if ((int)value > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
