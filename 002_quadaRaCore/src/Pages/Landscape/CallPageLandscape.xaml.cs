/*
 * A landscape call page that puts the app into full-screen presentation as soon as it is built. It
 * attaches a disposable to the page through DependsOn, which later asks for normal presentation
 * again. VideoWidth and VideoHeight scale the stream size from ScreenUtils by the current video
 * scaling setting, and are recomputed on every read.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using MvvmCross;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Core.Pages.Landscape
{
    public partial class CallPageLandscape : BaseContentPage<CallPageLandscape, CallViewModel>
    {
        /// <summary>
        /// Read on every get of VideoWidth and VideoHeight, so a change to the scaling setting
        /// shows up on the next read.
        /// </summary>
        private readonly ISettingsService _settings;

        public CallPageLandscape()
        {
            try
            {
                _settings = Mvx.IoCProvider.Resolve<ISettingsService>();

                InitializeComponent();

                var presentationService = Mvx.IoCProvider.Resolve<IPresentationService>();
                presentationService.ChangeTo(Presentation.FullScreen);

                // The restore action resolves its services only when it runs, and queues
                // ChangeTo(Normal) on the UI scheduler so the presentation change happens on the
                // UI thread wherever disposal occurs.
                Disposable.Create(() =>
                {
                    Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().UiScheduler.Schedule(() =>
                    {
                        Mvx.IoCProvider.Resolve<IPresentationService>().ChangeTo(Presentation.Normal);
                    });
                }).DependsOn(this);
            }
            catch (Exception exception)
            {
                // Any exception during construction is logged at Error level and swallowed, so the
                // page still exists. It may be left without settings or without the restore
                // action.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(exception, ".ctor", "/Users/runner/work/1/s/meltenex-Client/quadaRa.Core/Pages/Landscape/CallPageLandscape.xaml.cs", 34, LogLevel.Error, LogCategory.Other);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        public double VideoWidth
        {
            get
            {
                // Each known scale type multiplies the scaled stream width; for example,
                // FactorThree with a width of 320 gives 960.
                switch (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling)
                {
                    case VideoScaleType.None:
                        return ScreenUtils.ScaledVideoStreamWidth;

                    case VideoScaleType.FactorTwo:
                        return ScreenUtils.ScaledVideoStreamWidth * 2;

                    case VideoScaleType.FactorThree:
                        return ScreenUtils.ScaledVideoStreamWidth * 3;

                    default:
                        return ScreenUtils.ScaledVideoStreamHeight * 9000;
                }
            }
        }

        public double VideoHeight
        {
            get
            {
                // Uses the same cases as VideoWidth, applied to the scaled stream height.
                switch (_settings.CurrentSettings.CurrentVideoSettings.VideoScaling)
                {
                    case VideoScaleType.None:
                        return ScreenUtils.ScaledVideoStreamHeight;

                    case VideoScaleType.FactorTwo:
                        return ScreenUtils.ScaledVideoStreamHeight * 2;

                    case VideoScaleType.FactorThree:
                        return ScreenUtils.ScaledVideoStreamHeight * 3;

                    default:
                        return ScreenUtils.ScaledVideoStreamHeight * 9000;
                }
            }
        }
    }
}
