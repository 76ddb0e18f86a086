/*
 * Base for platform device-info services. Subclasses supply the UUID, safe-area paddings, notch
 * and home-button flags, and screen metrics. Idiom, manufacturer, model, name, platform, OS
 * version and device type are read from Xamarin.Essentials DeviceInfo on every access.
 */
using quadaRa.Core.Events;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quadaRa.Core.Services
{
  public abstract class AbstractDeviceInfoService : IDeviceInfoService
  {
    public abstract string UUID { get; }
    public abstract int    TopPadding { get; }
    public abstract int    BottomPadding { get; }
    public abstract bool   HasNotch { get; }
    public abstract bool   HasOnScreenHomeButton { get; }

    public abstract Size ScreenSize { get; }
    public abstract double ScreenScale { get; }
    public abstract bool       IsNarrowScreen { get; }
    public bool                IsPhone => DeviceInfo.Idiom == DeviceIdiom.Phone;
    /// <summary>
    /// Joins manufacturer, model, idiom, platform, OS version and device type into one line of
    /// text. Nothing is cached, so each read queries DeviceInfo again.
    /// </summary>
    public string DeviceInfoString =>
      $"{DeviceInfo.Manufacturer} {DeviceInfo.Model} ({DeviceInfo.Idiom}) {DeviceInfo.Platform} {DeviceInfo.VersionString} ({DeviceInfo.DeviceType})";
    public string DeviceName            => DeviceInfo.Name;
    public string DeviceManufacturer    => DeviceInfo.Manufacturer;
    public string DeviceModel           => DeviceInfo.Model;

    public DevicePlatform DevicePlatform =>
      DeviceInfo.Platform;

    public string VersionString => DeviceInfo.VersionString;

    public DeviceType DeviceType => DeviceInfo.DeviceType;
  }
}
