// Stand-in for FFImageLoading's core namespace, which quadaRa.Droid's FormsActivity imports but from
// which it calls nothing; this type only makes the namespace exist.
namespace FFImageLoading
{
    internal static class NamespaceMarker
    {
    }
}
