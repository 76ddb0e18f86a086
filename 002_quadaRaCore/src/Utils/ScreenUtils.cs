/*
 * Static, lazily cached screen and video-stream sizes resolved from the MvvmCross IoC container.
 * Each cached field starts at -1 to mean unset. The first read resolves IDeviceInfoService or
 * ISettingsService and stores the value, which later reads reuse even if the screen or settings
 * change. Scaled values divide by ScreenScale; the scaled video sizes are not cached and resolve
 * the device service on every read.
 */
using quadaRa.Core.Services;
using quadaRa.Core.Services.Settings;
using MvvmCross;

namespace quadaRa.Core.Utils
{
  public static class ScreenUtils
  {
    public static double Width
    {
      get
      {
        // A stored value below zero means not yet read. A real zero width is cached like any other
        // value.
        if (_width < 0)
          _width = Mvx.IoCProvider.Resolve<IDeviceInfoService>()
            .ScreenSize.Width;
        return _width;
      }
    }

    public static double Height
    {
      get
      {
        if (_height < 0)
          _height = Mvx.IoCProvider.Resolve<IDeviceInfoService>()
            .ScreenSize.Height;
        return _height;
      }
    }

    public static double ScaledHeight
    {
      get
      {
        if (_scaledHeight < 0)
        {
          var deviceInfoService =
            Mvx.IoCProvider.Resolve<IDeviceInfoService>();
          // Example: a height of 2400 at scale 3 is cached as 800.
          _scaledHeight = deviceInfoService.ScreenSize.Height /
                          deviceInfoService.ScreenScale;
        }

        return _scaledHeight;
      }
    }

    public static double ScaledWidth
    {
      get
      {
        if (_scaledWidth < 0)
        {
          var deviceInfoService =
            Mvx.IoCProvider.Resolve<IDeviceInfoService>();
          _scaledWidth = deviceInfoService.ScreenSize.Width /
                         deviceInfoService.ScreenScale;
        }

        return _scaledWidth;
      }
    }

    public static double VideoStreamWidth
    {
      get
      {
        // The render width is read once, so later video-settings changes do not reach this value.
        if (_videoStreamWidth < 0)
          _videoStreamWidth = Mvx.IoCProvider
            .Resolve<ISettingsService>().CurrentSettings
            .CurrentVideoSettings.RenderWidth;
        return _videoStreamWidth;
      }
    }

    public static double VideoStreamHeight
    {
      get
      {
        if (_videoStreamHeight < 0)
          _videoStreamHeight = Mvx.IoCProvider
            .Resolve<ISettingsService>().CurrentSettings
            .CurrentVideoSettings.RenderHeight;
        return _videoStreamHeight;
      }
    }

    public static double ScaledVideoStreamWidth =>
      VideoStreamWidth / Mvx.IoCProvider.Resolve<IDeviceInfoService>()
        .ScreenScale;

    public static double ScaledVideoStreamHeight =>
      VideoStreamHeight / Mvx.IoCProvider.Resolve<IDeviceInfoService>()
        .ScreenScale;

    /// <summary>
    /// The -1 marker means a negative value from the source would never be cached and would be
    /// resolved again on every read.
    /// </summary>
    private static double _width = -1d;
    private static double _height = -1d;
    private static double _scaledHeight = -1d;
    private static double _scaledWidth = -1d;
    private static double _videoStreamWidth = -1d, _videoStreamHeight = -1d;
  }
}
