using Xamarin.Forms;

namespace SevenDays.CustomElements
{
    /// <summary>
    /// Subclass of TimePicker that declares no members of its own.
    /// </summary>
    public class CustomTimePickerNoBorder : TimePicker
    {
    }
}
