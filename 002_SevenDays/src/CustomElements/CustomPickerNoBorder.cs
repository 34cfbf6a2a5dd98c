using Xamarin.Forms;

namespace SevenDays.CustomElements
{
    /// <summary>
    /// Subclass of Picker that declares no members of its own.
    /// </summary>
    public class CustomPickerNoBorder : Picker
    {
    }
}
