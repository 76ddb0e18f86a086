/*
 * Code-behind for a call page. It resolves the settings service, builds the XAML, and adds a
 * fallback so that tapping the open-door button runs the view model's open-door command when the
 * button has no bound command. Two computed properties size the video by multiplying the scaled
 * stream size by the configured scaling factor.
 */
using System;
using System.Reactive.Linq;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages
{
    public partial class CallPage : BaseContentPage<CallPage, CallViewModel>
    {
        /// <summary>
        /// Read on every access of VideoWidth and VideoHeight, so the current scaling setting is
        /// used each time.
        /// </summary>
        private readonly ISettingsService _settings;

        public CallPage()
        {
            // A failure in resolution, component setup or subscription is logged, then rethrown,
            // so construction still fails.
            try
            {
                _settings = Mvx.IoCProvider.Resolve<ISettingsService>();

                // Must run before the subscription, because it creates OpenDoorButton.
                InitializeComponent();

                // Passes only true taps, and only while TapCommand is null, so the manual path
                // runs only without a bound command; DependsOn(this) attaches the subscription to
                // the page.
                OpenDoorButton.OnTapCommand.WhereIsTrue()
                    .Where(_ => OpenDoorButton.TapCommand == null)
                    .LogOnNext("Open Door button not binded properly falling back to manual binding")
                    .Where(_ => ViewModel is not null)
                    .Subscribe(x => ViewModel.OpenDoorCommand.Execute(x)).DependsOn(this);
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILogger>().LogException(e);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// With FactorTwo and a scaled stream width of 320, the width is 640. Unlisted scaling
        /// values take the default arm.
        /// </summary>
        public double VideoWidth =>
            _settings.CurrentSettings.CurrentVideoSettings.VideoScaling switch
            {
                VideoScaleType.NoScaling => ScreenUtils.ScaledVideoStreamWidth,
                VideoScaleType.FactorTwo => ScreenUtils.ScaledVideoStreamWidth * 2,
                VideoScaleType.FactorThree => ScreenUtils.ScaledVideoStreamWidth * 3,
                _ => ScreenUtils.ScaledVideoStreamHeight * 9000,
            };

        /// <summary>
        /// Uses the same factors as VideoWidth, so the three named types keep the stream's aspect
        /// ratio.
        /// </summary>
        public double VideoHeight =>
            _settings.CurrentSettings.CurrentVideoSettings.VideoScaling switch
            {
                VideoScaleType.NoScaling => ScreenUtils.ScaledVideoStreamHeight,
                VideoScaleType.FactorTwo => ScreenUtils.ScaledVideoStreamHeight * 2,
                VideoScaleType.FactorThree => ScreenUtils.ScaledVideoStreamHeight * 3,
                _ => ScreenUtils.ScaledVideoStreamHeight * 9000,
            };
    }

}
