// Stand-in for Xamarin.Forms.Platform.Android (the Android platform of Xamarin.Forms, not served for
// net10.0): Forms.Init (the Forms platform on the main looper), ExportRendererAttribute,
// Platform.CreateRendererWithContext, the renderer bases (VisualElementRenderer, ViewRenderer,
// SliderRenderer, ListViewRenderer) that hand a Forms element to a native view and attach its platform
// effects, PlatformEffect, ElementChangedEventArgs, ColorExtensions.ToAndroid, FormsEditText and
// FormsAppCompatActivity.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    /// <summary>
    /// Starts Xamarin.Forms on the device: its platform services (the main thread is the main
    /// looper), device info, system styles, and the renderers and effects the app exports.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        internal static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            IsInitialized = true;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // The idiom is always Phone in this stub, while Xamarin.Forms picks Phone or Tablet
            // from the size of the device's screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<Internals.ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Internals.Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    /// <summary>
    /// Registers a renderer type for a Forms element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            byte Channel(double value) => (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);
            return new global::Android.Graphics.Color(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        /// <summary>
        /// The exported renderer of the element's type, made with the context and handed the
        /// element; null when the app exports none for it.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            // An element type with no exported renderer gives null in this stub, unlike
            // Xamarin.Forms, which falls back to a default renderer.
            var renderer = Internals.Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            renderer?.SetElement(element);
            return renderer;
        }
    }

    /// <summary>
    /// A platform effect: attached to the native control (Control) and its renderer (Container).
    /// </summary>
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    /// <summary>
    /// Shows a Forms element as native views: hands the element on through OnElementChanged and
    /// attaches the element's platform effects to the native control.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        internal virtual AView EffectControl => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                ((IElementController)oldElement).EffectControlProvider = null;
            }
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null) ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) =>
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(EffectControl);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                ((IElementController)Element).EffectControlProvider = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A renderer whose element is shown by one native view, the Control.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        internal override AView EffectControl => Control;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Control?.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Shows a Slider as a SeekBar of 0..1000 and moves the slider's value with it.
    /// </summary>
    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        const int Steps = 1000;

        public SliderRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                var seekBar = new SeekBar(Context) { Max = Steps };
                seekBar.ProgressChanged += (s, args) =>
                {
                    if (args.FromUser && Element != null)
                        Element.Value = Element.Minimum + (Element.Maximum - Element.Minimum) * args.Progress / Steps;
                };
                SetNativeControl(seekBar);
            }
            UpdateProgress();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Slider.ValueProperty.PropertyName || e.PropertyName == Slider.MinimumProperty.PropertyName || e.PropertyName == Slider.MaximumProperty.PropertyName)
                UpdateProgress();
        }

        void UpdateProgress()
        {
            var range = Element.Maximum - Element.Minimum;
            Control.Progress = range <= 0 ? 0 : (int)((Element.Value - Element.Minimum) / range * Steps);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // The native ListView is given no adapter, so none of the element's items are shown,
            // unlike Xamarin.Forms, whose renderer fills the list from ItemsSource.
            if (Control == null && e.NewElement != null) SetNativeControl(new global::Android.Widget.ListView(Context));
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Nothing of the AppCompat renderers is called; 003 only imports the namespace.
    /// </summary>
    static class AppCompatRenderers
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// An activity hosting a Forms application: it makes the application current and tells it when
    /// the app starts, goes to sleep (paused) and resumes; back goes to the application's pages first.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;
        bool _asleep;

        internal System.Reflection.Assembly ResourceAssembly { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null || _started) return;
            _started = true;
            _application.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_application == null) return;
            _asleep = true;
            _application.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application == null || !_asleep) return;
            _asleep = false;
            _application.SendResume();
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Xamarin.Forms' view of the device. The stand-in phone's network reaches only this machine.
    /// </summary>
    sealed class AndroidPlatformServices : Internals.IPlatformServices
    {
        static readonly Handler MainHandler = new Handler(Looper.MainLooper);
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light in this stub, while Xamarin.Forms reads the night mode from the device's
        /// configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

        public Internals.Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Only loopback addresses are fetched in this stub; Xamarin.Forms fetches any URI it
            // is given.
            if (!uri.IsLoopback) throw new HttpRequestException("No route to " + uri.Host + ": the phone's network reaches only this machine");
            return await Http.GetStreamAsync(uri, cancellationToken);
        }

        public Internals.IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFile();

        /// <summary>
        /// The URI is only written to the log, unlike Xamarin.Forms, which starts an activity to
        /// view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => global::Android.Util.Log.Info("Forms", "open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback()) MainHandler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
            MainHandler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => global::Android.App.ActivityManagerService.FinishAll();

        /// <summary>
        /// Always a zero size in this stub, unlike Xamarin.Forms, which measures the element's
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>
    /// Animation frames every 16 ms on the main looper.
    /// </summary>
    sealed class LooperTicker : Internals.Ticker
    {
        static readonly Handler MainHandler = new Handler(Looper.MainLooper);
        int _run;

        protected override void EnableTimer()
        {
            var run = ++_run;
            void Frame()
            {
                if (run != _run) return;
                SendSignals(-1);
                MainHandler.PostDelayed(Frame, 16);
            }
            MainHandler.Post(Frame);
        }

        protected override void DisableTimer() => _run++;
    }

    sealed class AndroidDeviceInfo : Internals.DeviceInfo
    {
        static global::Android.Util.DisplayMetrics Metrics => global::Android.Content.Res.Resources.System.DisplayMetrics;

        public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);

        public override double ScalingFactor => Metrics.Density;
    }

    /// <summary>
    /// The app's own files (files/ in the data folder).
    /// </summary>
    sealed class IsolatedStorageFile : Internals.IIsolatedStorageFile
    {
        static string PathOf(string path) => Path.Combine(global::Android.AndroidHost.Folder("files"), path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
    }

    /// <summary>
    /// The device's text styles (Device.Styles).
    /// </summary>
    sealed class SystemResourcesProvider : Internals.ISystemResourcesProvider
    {
        public Internals.IResourceDictionary GetSystemResources()
        {
            // The sizes here are fixed, where Xamarin.Forms builds these styles from the text
            // appearances of the Android theme.
            Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(14),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12)
            };
        }
    }
}
