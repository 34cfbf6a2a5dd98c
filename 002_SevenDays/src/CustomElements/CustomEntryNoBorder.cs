using Xamarin.Forms;

namespace SevenDays.CustomElements
{
    /// <summary>
    /// Subclass of Entry that declares no members of its own.
    /// </summary>
    public class CustomEntryNoBorder : Entry
    {
    }
}
