// Stand-in for the Xamarin.CommunityToolkit namespaces that quadaRa imports but from which it calls
// nothing; these types only make the namespaces exist.
namespace Xamarin.CommunityToolkit.Markup
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    internal static class NamespaceMarker
    {
    }
}
