// Stand-in for the community toolkit's XCT.Init entry point; the toolkit's renderers don't exist here.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    // Declares the namespace that the app names in a using line.
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // Declares the namespace that the app names in a using line.
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    // Declares the namespace that the app names in a using line.
    internal static class NamespaceMarker
    {
    }
}
