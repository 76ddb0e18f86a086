/*
 * Landscape watch-door page that switches the app to full-screen presentation while it is built
 * and sets up a disposable which, when disposed, switches back to normal presentation on the UI
 * scheduler. Its two size properties read the current video scaling setting and multiply the
 * scaled stream dimensions from ScreenUtils accordingly.
 */
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WatchDoorLandscape : BaseContentPage<WatchDoorLandscape, WatchDoorViewModel>
    {
        readonly ISettingsService _settings;

        public WatchDoorLandscape()
        {
            // Any failure while resolving services, loading the XAML or changing presentation is
            // logged rather than rethrown, so construction still completes.
            try
            {
                _settings = Mvx.IoCProvider.Resolve<ISettingsService>();

                InitializeComponent();

                Mvx.IoCProvider.Resolve<IPresentationService>().ChangeTo(Services.Presentation.FullScreen);

                // The return to Normal is wrapped in a disposable tied to the page with DependsOn,
                // so it runs only when that disposable is disposed, and then on the UI scheduler,
                // not during construction.
                Disposable.Create(() =>
                {
                    Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().UiScheduler.Schedule(() =>
                    {
                        Mvx.IoCProvider.Resolve<IPresentationService>().ChangeTo(Services.Presentation.Normal);
                    });
                }).DependsOn(this);
            }
            catch (System.Exception ex)
            {
                Mvx.IoCProvider.Resolve<ILogger>().LogException(ex);
            }
        }

        public double VideoWidth
        {
            get
            {
                // With FactorTwo and a scaled stream width of 320, this yields 640; any scaling
                // value not listed falls back to factor 1.
                return _settings.CurrentSettings.CurrentVideoSettings.VideoScaling switch
                {
                    VideoScaleType.FactorTwo => ScreenUtils.ScaledVideoStreamWidth * 2,
                    VideoScaleType.FactorThree => ScreenUtils.ScaledVideoStreamWidth * 3,
                    VideoScaleType.FactorMax => ScreenUtils.ScaledVideoStreamHeight * 9 * 1000,
                    _ => ScreenUtils.ScaledVideoStreamWidth * 1
                };
            }
        }
        public double VideoHeight
        {
            get
            {
                // Mirrors the width switch: with FactorThree and a scaled stream height of 180,
                // this yields 540.
                return _settings.CurrentSettings.CurrentVideoSettings.VideoScaling switch
                {
                    VideoScaleType.FactorTwo => ScreenUtils.ScaledVideoStreamHeight * 2,
                    VideoScaleType.FactorThree => ScreenUtils.ScaledVideoStreamHeight * 3,
                    VideoScaleType.FactorMax => ScreenUtils.ScaledVideoStreamHeight * 9 * 1000,
                    _ => ScreenUtils.ScaledVideoStreamHeight * 1
                };
            }
        }
    }
}
