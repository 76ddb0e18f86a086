// Stand-in for the Android halves of two Forms libraries that 003's Setup starts:
// FFImageLoading.Forms.Platform.CachedImageRenderer.Init and
// Octane.Xamarin.Forms.VideoPlayer.Android.FormsVideoPlayer.Init. On a phone they register the
// libraries' native renderers; the stand-in phone shows CachedImage and VideoPlayer from their Forms
// elements, so Init only records that the library was started.

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        internal static bool IsInitialized { get; private set; }

        internal static bool? FastRenderers { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRenderers = enableFastRenderer;
            IsInitialized = true;
        }
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Android
{
    public static class FormsVideoPlayer
    {
        internal static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}
