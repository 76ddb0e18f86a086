/*
 * Device and screen facts for layout and diagnostics: identifier, form factor, safe-area paddings
 * and notch, screen size and scale, name, model and manufacturer strings, platform and version,
 * using Xamarin.Essentials platform and device types and the Xamarin.Forms Size.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quadaRa.Core.Services
{
    public interface IDeviceInfoService
    {
        string UUID { get; }
        bool IsPhone { get; }
        int TopPadding { get; }
        int BottomPadding { get; }
        bool HasNotch { get; }
        bool HasOnScreenHomeButton { get; }
        Size ScreenSize { get; }
        double ScreenScale { get; }
        bool IsNarrowScreen { get; }
        string DeviceInfoString { get; }
        string DeviceName { get; }
        string DeviceManufacturer { get; }
        string DeviceModel { get; }
        DevicePlatform DevicePlatform { get; }
        string VersionString { get; }
        DeviceType DeviceType { get; }
    }
}
