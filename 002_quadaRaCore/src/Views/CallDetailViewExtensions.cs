/*
 * Connects a video player to a call detail view model so recorded mailbox video can be loaded,
 * played and stopped from the view model's commands. Mailbox bytes become the player's source.
 * Player state events feed a subject that drives MailboxPlaybackState. Play, stop and back
 * commands control the player. Every handler and subscription is registered with one
 * CompositeDisposable, and the caller disposes it to detach everything and reset the status to
 * Idle.
 */
using IPClient.Interfaces;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using Octane.Xamarin.Forms.VideoPlayer;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public static class CallDetailViewExtensions
    {
        /// <summary>
        /// Returns Disposable.Empty when there is no view model. Otherwise it returns the
        /// composite, which the caller owns and must dispose to unhook the player.
        /// </summary>
        public static IDisposable InitPlayer(this VisualElement page, CallDetailViewModel viewModel, VideoPlayer player)
        {
            if (viewModel == null)
            {
                Mvx.IoCProvider.Resolve<ILogger>().Log(
                    "No ViewModel to initialize player with",
                    LogLevel.Warning,
                    category: LogCategory.Video);
                return Disposable.Empty;
            }

            // Clears any earlier source so the player only shows video that arrives through
            // MailboxData below.
            player.Source = null;

            CompositeDisposable disposables = new();

            try
            {
                // Registered first, so disposal always resets the playback status to Idle.
                Disposable
                    .Create(() => { viewModel.MailboxPlaybackState.Value = MailboxStatus.Idle; })
                    .DependsOn(disposables);

                player.TimeElapsedInterval = 1;
                EventHandler<VideoPlayerEventArgs> timeElapsedEventHandler = (sender, e) =>
                {
                    viewModel.UpdateTime(e.CurrentTime);
                };
                player.TimeElapsed += timeElapsedEventHandler;

                Disposable
                    .Create(() => player.TimeElapsed -= timeElapsedEventHandler)
                    .DependsOn(disposables);

                // Seeded with Idle, and it replays its latest value to each new subscriber.
                // Because of this, the play pipeline can still see Prepared when the player
                // reached it before the command was pressed.
                BehaviorSubject<PlayerState> playerStateSubject = new(PlayerState.Idle);

                playerStateSubject
                    .DependsOn(disposables)
                    .Subscribe(state =>
                    {
                        // Any state not listed here, including Prepared and Failed, maps to
                        // Idle.
                        viewModel.MailboxPlaybackState.Value = state switch
                        {
                            PlayerState.Playing => MailboxStatus.Playing,
                            PlayerState.Paused => MailboxStatus.Paused,
                            PlayerState.Completed => MailboxStatus.Finished,
                            _ => MailboxStatus.Idle
                        };
                    })
                    .DependsOn(disposables)
                    ;

                EventHandler<VideoPlayerStateChangedEventArgs> playerStateChangedEventHandler = (sender, e) =>
                {
                    Mvx.IoCProvider.Resolve<ILogger>().Log("new player state = " + e.CurrentState.ToString(), LogLevel.Debug, category: LogCategory.Video);
                    // Failed shows an alert and Completed rewinds the displayed time to zero. In
                    // both cases the state is still forwarded to the subject afterwards.
                    if (e.CurrentState == PlayerState.Failed)
                    {
                        Mvx.IoCProvider.Resolve<Acr.UserDialogs.IUserDialogs>()
                        .Alert(viewModel.Translate("MailboxVideoFailedMessage"), viewModel.Translate("MailboxVideoFailedTitle"), viewModel.Translate("OK"))
                        .DependsOn(disposables);
                    }
                    else if (e.CurrentState == PlayerState.Completed)
                    {
                        viewModel.UpdateTime(TimeSpan.Zero);
                    }
                    playerStateSubject.OnNext(e.CurrentState);
                };
                player.PlayerStateChanged += playerStateChangedEventHandler;

                Disposable
                    .Create(() => player.PlayerStateChanged -= playerStateChangedEventHandler)
                    .DependsOn(disposables)
                    ;

                // The separate Failed event goes through the same subject, so the status falls
                // back to Idle through the mapping above.
                EventHandler<VideoPlayerErrorEventArgs> playerStateFailedEventHandler = (sender, e) =>
                {
                    playerStateSubject.OnNext(PlayerState.Failed);
                };
                player.Failed += playerStateFailedEventHandler;

                Disposable
                    .Create(() => player.Failed -= playerStateFailedEventHandler)
                    .DependsOn(disposables)
                    ;

                // Duplicate and null data are dropped. Both the source setter and the play
                // pipeline subscribe to this sequence separately.
                var onMailboxData = viewModel.MailboxData
                    .DistinctUntilChanged()
                    .WhereNotNull()
                    .Schedule(CreateOn.TaskPool)
                    .Schedule(NextOn.TaskPool);

                // The factory builds a new MemoryStream on each call, so the player can reopen the
                // same bytes.
                onMailboxData
                    .Schedule(NextOn.UI)
                    .Subscribe(data => player.Source = VideoSource.FromStream(() => new MemoryStream(data), "MP4"))
                    .DependsOn(disposables);

                // Example: a play press on a video call waits for the first mailbox data, then for
                // Prepared from the subject. It then checks player.State again and calls Play on
                // the UI scheduler. If the player has moved past Prepared by then, the press does
                // nothing. Once this pipeline errors or completes, later play presses are no
                // longer handled.
                viewModel.PlayMailboxCommand
                    .Where(x => viewModel.MediaType == EscapedCallMediaType.Video)
                    .Schedule(CreateOn.TaskPool)
                    .SelectMany(x => onMailboxData.Take(1))
                    .SelectMany(x => playerStateSubject
                        .Where(s => s == Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Prepared)
                        .Take(1)
                        .Where(_ => player.State
                        == Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Prepared))
                    .LogOnNext("PLAY mailbox video")
                    .LogError()
                    .Schedule(NextOn.UI)
                    .Subscribe(x => player.Play(),
                        e =>
                        {
                            viewModel.RaiseAllPropertiesChanged();
                        },
                        () =>
                        {
                            viewModel.RaiseAllPropertiesChanged();
                        })
                    .DependsOn(disposables);

                // Stop only pauses, and a NullReferenceException from the player is ignored.
                viewModel.StopMailboxCommand
                    .Where(x => viewModel.MediaType == EscapedCallMediaType.Video)
                    .LogOnNext("STOP mailbox video")
                    .Subscribe(_ =>
                    {
                        try
                        {
                            player.Pause();
                        }
                        catch (System.NullReferenceException) { }
                    })
                    .DependsOn(disposables);

                // Going back pauses the player, then disposes the page if it is disposable.
                viewModel.GoBackCommand.Subscribe(a =>
                {
                    try
                    {
                        player.Pause();
                    }
                    catch (System.NullReferenceException) { }
                    page.DisposeIfDisposable();
                })
                .DependsOn(disposables);

                // On disposal, the player is paused only if it is still Playing, and a
                // NullReferenceException is ignored.
                Disposable
                    .Create(() =>
                    {
                        if (player != null && player.State == Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Playing)
                            try
                            {
                                player.Pause();
                            }
                            catch (System.NullReferenceException) { }
                    })
                    .DependsOn(disposables);
            }
            catch (Exception e)
            {
                // Disposing here runs everything registered so far, including the Idle reset and
                // handler removal, and the disposed composite is still returned.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(e);
                disposables.Dispose();
            }
            return disposables;
        }
    }
}
