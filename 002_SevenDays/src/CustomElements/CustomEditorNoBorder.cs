using Xamarin.Forms;

namespace SevenDays.CustomElements
{
    /// <summary>
    /// Subclass of Editor that declares no members of its own.
    /// </summary>
    public class CustomEditorNoBorder : Editor
    {
    }
}
