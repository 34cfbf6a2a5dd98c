using Xamarin.Forms;

namespace SevenDays.CustomElements
{
    /// <summary>
    /// Subclass of DatePicker that declares no members of its own.
    /// </summary>
    public class CustomDatePickerNoBorder : DatePicker
    {
    }
}
