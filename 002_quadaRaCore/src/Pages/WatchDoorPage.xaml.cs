/*
 * Code-behind for a door page with a video view and an open-door button. The constructor resolves
 * the settings service, builds the XAML controls, and adds a fallback that runs the view model's
 * open-door command when the button was not given a tap command by binding. The two size
 * properties scale the video stream size by the factor in the current video settings.
 */
using System;
using System.Reactive.Linq;
using Xamarin.Forms.Xaml;
using MvvmCross;

using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WatchDoorPage : BaseContentPage<WatchDoorPage, WatchDoorViewModel>
    {
        /// <summary>
        /// Read again on every get of VideoWidth and VideoHeight, so a change of scaling setting
        /// shows up on the next read.
        /// </summary>
        private readonly ISettingsService _settings;

        public WatchDoorPage() : base()
        {
            try
            {
                _settings = Mvx.IoCProvider.Resolve<ISettingsService>();

#pragma warning disable SA1101
                // Must run before the subscription below, because it creates OpenDoorButton.
                InitializeComponent();

                #region DataBinding
                // Fallback path: a tap is forwarded only when its value is true, no TapCommand is
                // bound and a ViewModel exists; the tap value is passed on to OpenDoorCommand.
                OpenDoorButton.OnTapCommand
                              .WhereIsTrue()
                              .Where(_ => OpenDoorButton.TapCommand == null)
                              .LogOnNext("Open Door button not binded properly falling back to manual binding")
                              .Where(_=>ViewModel !=null)
                              .Subscribe(x => ViewModel.OpenDoorCommand.Execute(x))
                              .DependsOn(this);
                #endregion
#pragma warning restore SA1101

            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the page is still built, though
                // _settings may be unset.
                Mvx.IoCProvider.Resolve<Services.Logger.ILogger>().LogException(e);
            }
        }

        /// <summary>
        /// Multiplies the scaled stream width by the scaling factor; for example, a width of 640
        /// with FactorTwo gives 1280.
        /// </summary>
        public double VideoWidth
        {
            get
            {
                if (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling == Models.Settings.VideoScaleType.NoScale)
                {
                    return ScreenUtils.ScaledVideoStreamWidth;
                }

                if (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling == Models.Settings.VideoScaleType.FactorTwo)
                {
                    return ScreenUtils.ScaledVideoStreamWidth * 2;
                }

                if (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling == Models.Settings.VideoScaleType.FactorThree)
                {
                    return ScreenUtils.ScaledVideoStreamWidth * 3;
                }

                return ScreenUtils.ScaledVideoStreamHeight * 9000;
            }
        }

        /// <summary>
        /// Same choice as VideoWidth, applied to the height; for example, a height of 360 with
        /// FactorThree gives 1080.
        /// </summary>
        public double VideoHeight
        {
            get
            {
                if (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling == Models.Settings.VideoScaleType.NoScale)
                {
                    return ScreenUtils.ScaledVideoStreamHeight;
                }

                if (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling == Models.Settings.VideoScaleType.FactorTwo)
                {
                    return ScreenUtils.ScaledVideoStreamHeight * 2;
                }

                if (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling == Models.Settings.VideoScaleType.FactorThree)
                {
                    return ScreenUtils.ScaledVideoStreamHeight * 3;
                }

                return ScreenUtils.ScaledVideoStreamHeight * 9000;
            }
        }
    }
}
