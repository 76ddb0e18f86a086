/*
 * Sets up the landscape call detail page, which shows its view model's video in VideoView. On
 * Android it switches the presentation to full screen and registers a disposable with the page
 * that switches it back. Each non-null view model gets a player, registered through the serial
 * disposable field.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using MvvmCross;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using Xamarin.Forms;

namespace quadaRa.Core.Pages.Landscape
{
    public partial class CallDetailPageLandscape : BaseContentPage<CallDetailPageLandscape, CallDetailViewModel>
    {
        public CallDetailPageLandscape()
        {
            try
            {
                InitializeComponent();

                _mainPlayerDisposable.DependsOn(this);

                if (Device.RuntimePlatform.Equals("Android"))
                {
                    Mvx.IoCProvider.Resolve<IPresentationService>().ChangeTo(Presentation.FullScreen);

                    Disposable.Create(() => {
                        // The restore to normal is scheduled on the UI scheduler, whichever thread
                        // disposes it.
                        Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().UiScheduler.Schedule(() =>
                        {
                            Mvx.IoCProvider.Resolve<IPresentationService>().ChangeTo(Presentation.Normal);
                        });
                    }).DependsOn(this);
                }
            }
            catch (Exception ex) {
                // Any failure in construction is logged and swallowed, so the page is still
                // created.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(ex);
            }
        }

        /// <summary>
        /// A SerialDisposable disposes its previous content whenever that content is replaced.
        /// </summary>
        readonly SerialDisposable _mainPlayerDisposable = new SerialDisposable();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context can become null, and the player is only set up when a view model
            // exists.
            if (ViewModel != null)
            {
                this.InitPlayer(ViewModel, VideoView).DependsOn(_mainPlayerDisposable);
            }
        }
    }
}
