// Stand-in for FFImageLoading.Forms' CachedImage: a Forms view that shows Source with Aspect, and
// ErrorPlaceholder instead when Source cannot be loaded.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
                propertyChanged: (b, o, n) => ((CachedImage)b).Show());

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit,
                propertyChanged: (b, o, n) => ((CachedImage)b)._image.Aspect = (Aspect)n);

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage),
                propertyChanged: (b, o, n) => ((CachedImage)b).Show());

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Image _image = new Image();
        private CancellationTokenSource _loading;

        public CachedImage()
        {
            Content = _image;
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        /// <summary>
        /// Shows Source, then checks once that it loads; when it does not, ErrorPlaceholder replaces
        /// it.
        /// </summary>
        private async void Show()
        {
            // Nothing is cached in this stub: each change of Source or ErrorPlaceholder loads the
            // image again through Image. FFImageLoading keeps its own memory and disk caches.
            var loading = new CancellationTokenSource();
            Interlocked.Exchange(ref _loading, loading)?.Cancel();
            var source = Source;
            _image.Source = source;
            if (ErrorPlaceholder == null || source == null)
                return;

            if (await CanLoad(source, loading.Token) || loading.IsCancellationRequested)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (!loading.IsCancellationRequested)
                    _image.Source = ErrorPlaceholder;
            });
        }

        private static async Task<bool> CanLoad(ImageSource source, CancellationToken token)
        {
            try
            {
                switch (source)
                {
                    case UriImageSource uri when uri.Uri == null:
                        return false;
                    case UriImageSource uri when uri.Uri.IsFile:
                        return File.Exists(uri.Uri.LocalPath);
                    case UriImageSource uri:
                        using (var response = await Http.GetAsync(uri.Uri, HttpCompletionOption.ResponseHeadersRead, token))
                            return response.IsSuccessStatusCode;
                    case StreamImageSource stream:
                        using (var data = await ((IStreamImageSource)stream).GetStreamAsync(token))
                            return data != null;
                    default:
                        // File sources name the app's bundled images, which the platform resolves.
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
