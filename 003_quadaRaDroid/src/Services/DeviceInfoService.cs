using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content.Res;
using Android.Provider;
using Android.Views;
using quadaRa.Core.Services;
using Size = Xamarin.Forms.Size;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// Screen metrics of the device and the current orientation. FormsActivity handles rotation
    /// itself, so the pages report the orientation through SetOrientation when their size changes.
    /// </summary>
    public class DeviceInfoService : AbstractDeviceInfoService, IManualOrientationDetectionService
    {
        /// <summary>
        /// Screens narrower than this many device-independent pixels count as narrow.
        /// </summary>
        private const double NarrowScreenWidth = 360;

        private readonly BehaviorSubject<UIType> _orientation = new BehaviorSubject<UIType>(
            Resources.Configuration.Orientation == Orientation.Landscape ? UIType.Landscape : UIType.Portrait);

        private static Resources Resources => Application.Context.Resources;

        public override string UUID => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

        public override int TopPadding => SystemBarHeight("status_bar_height");

        public override int BottomPadding => HasOnScreenHomeButton ? SystemBarHeight("navigation_bar_height") : 0;

        /// <summary>
        /// Android lays the app out below a display cutout, so no page has to make room for one.
        /// </summary>
        public override bool HasNotch => false;

        /// <summary>
        /// Devices without hardware keys show the navigation bar with its home button on screen.
        /// </summary>
        public override bool HasOnScreenHomeButton => !ViewConfiguration.Get(Application.Context).HasPermanentMenuKey;

        /// <summary>
        /// In pixels; ScreenScale converts them to device-independent pixels.
        /// </summary>
        public override Size ScreenSize => new Size(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);

        public override double ScreenScale => Resources.DisplayMetrics.Density;

        public override bool IsNarrowScreen => Math.Min(ScreenSize.Width, ScreenSize.Height) / ScreenScale < NarrowScreenWidth;

        public UIType CurrentOrientation => _orientation.Value;

        /// <summary>
        /// Emits the current orientation on subscribe, then each change.
        /// </summary>
        public IObservable<UIType> OnOrientationChange() => _orientation.DistinctUntilChanged();

        public void SetOrientation(UIType orientation) => _orientation.OnNext(orientation);

        public UIType GetOrientation() => _orientation.Value;

        /// <summary>
        /// Height of the named system bar in device-independent pixels, 0 when the device has none.
        /// </summary>
        private static int SystemBarHeight(string name)
        {
            var id = Resources.GetIdentifier(name, "dimen", "android");
            return id > 0 ? (int)(Resources.GetDimensionPixelSize(id) / Resources.DisplayMetrics.Density) : 0;
        }
    }
}
