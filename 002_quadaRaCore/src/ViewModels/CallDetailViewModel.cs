/*
 * Shows one escaped call: it fills display properties from the call, loads a preview image over
 * HTTP, plays recorded audio or fetches video bytes, marks the call viewed and deletes it. Prepare
 * or Show must run before any call-backed property is read, because _call stays null until one of
 * them sets it. Initialize turns any MailboxLoadingError other than None into the Error playback
 * state and an icon and text. The Play, Delete and SetViewed HTTP subscriptions are registered
 * under the HttpCall key, and the audio playback subscription under the Playback key that Stop
 * disposes. Closing always goes through Return, which hands an EventAction result back to the
 * caller.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using IPClient.Interfaces;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.ViewModels.Items;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.Services;
using Async = quadaRa.Core.Utils.Async;

namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// None is filtered out by the subscription in Initialize. FailedLoadingAudio picks the audio
    /// icon and text, and any other value picks the video ones.
    /// </summary>
    public enum MailboxLoadingError
    {
        None,
        FailedLoadingAudio,
        FailedLoadingVideo,
    }

    public class CallDetailViewModel : BaseNavigationViewModel, IMvxViewModel<IEscapedCall, EventAction>, IDetailViewModel
    {
        #region Disposables

        /// <summary>
        /// Keys passed to DependsOn for the subscriptions. Stop disposes by the Playback key.
        /// </summary>
        private enum Disposables
        {
            Playback,
            HttpCall,
        }

        #endregion

        #region Members

        private readonly ILogger _logger;
        private readonly IDoorCallApiService  _doorCallApi;
        private readonly ISettingsService _settingsService;
        private readonly IFileAccess _fileAccess;

        /// <summary>
        /// Null until Prepare or Show runs. ID, Info, Camera, IsDoorbell and most other properties
        /// dereference it.
        /// </summary>
        private IEscapedCall _call;
        private readonly IAudioPlayerService _audioPlayerService;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Set by the first fetch in LoadThumbnail and reused by later calls. The byte patch in
        /// LoadThumbnail changes this same array.
        /// </summary>
        private byte[] _thumbnailData;

        private readonly IMvxTextProvider _textProvider;
        private readonly IGalreRo _galreRo;

        #endregion

        #region Constructor
        
        public CallDetailViewModel(ILogger logger, ISettingsService settingsService, IAudioPlayerService audioPlayerService
            , IUserDialogs userDialogs, IFileAccess fileAccess
            , IMvxTextProvider textProvider, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IGalreRo galreRo,
            IDoorCallApiService doorCallApi)
            : base(logProvider, navigationService)
        {
            _userDialogs = userDialogs;
            _audioPlayerService = audioPlayerService;
            _logger = logger;
            _doorCallApi = doorCallApi;
            _settingsService = settingsService;
            _fileAccess = fileAccess;
            _textProvider = textProvider;
            _galreRo = galreRo;

            Title = Translate("EscapedCall");

            // The player starts Idle, and Prepare or Show override this with Idle or NoMedia.
            MailboxPlaybackState = new ReactiveProperty<MailboxStatus>(this, nameof(MailboxPlaybackState), MailboxStatus.Idle);
            IsLoadingImage = new ReactiveProperty<bool>(this, nameof(IsLoadingImage));
            FailedToLoadPreview = new ReactiveProperty<bool?>(this, nameof(FailedToLoadPreview));
            // The colon is escaped because custom TimeSpan formats need literal characters quoted.
            // For example, 75 seconds gives "01:15".
            MailboxPlayTime = new ReactiveProperty<string>(this, nameof(MailboxPlayTime), TimeSpan.Zero.ToString("mm\\:ss"));

            // The base view model's action button becomes Delete, and pressing it runs Delete
            // through ActionCommand.
            HasAction.Value = true;
            ActionText.Value = Translate("Delete");
            ActionCommand
                .Do(_ => Delete())
                .Subscribe()
                .DependsOn(this);

            Preview = new ReactiveProperty<ImageSource>(this, nameof(Preview));
            State = new ReactiveProperty<EscapedCallState>(this, nameof(State));
            PlayMailboxCommand = new ReactiveCommand(Play);
            StopMailboxCommand = new ReactiveCommand(Stop);
            FullscreenCommand = new ReactiveCommand(() =>
            {
                _logger.Log("Fullscreen button clicked",LogLevel.Debug);
            });

            // Going back closes the view with Viewed, while Delete closes it with Deleted.
            GoBackCommand = new ReactiveAsyncCommand(() => Return(EventAction.Viewed));
            MailboxData = new ReactiveProperty<byte[]>(this, nameof(MailboxData));
            MailboxLoadingError = new ReactiveProperty<MailboxLoadingError>(this, nameof(MailboxLoadingError));
            MailboxLoadingErrorImage = new ReactiveProperty<string>(this, nameof(MailboxLoadingErrorImage));
            MailboxLoadingErrorText = new ReactiveProperty<string>(this, nameof(MailboxLoadingErrorText));
        }

        #endregion

        #region Lifecycle
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                CanGoBack.Value = true;

                // IsThumbnailVisible is computed rather than reactive, so each playback state
                // change has to raise its change by hand.
                MailboxPlaybackState.Subscribe(_ => RaisePropertyChanged(() => IsThumbnailVisible))
                    .DependsOn(ViewModelLifeTime);

                // The Error state set here also makes HasVideo false, which is why HasVideo is
                // raised at the end.
                MailboxLoadingError
                    .Where(x => x != ViewModels.MailboxLoadingError.None)
                    .Subscribe(err =>
                    {
                        MailboxPlaybackState.Value = MailboxStatus.Error;
                        MailboxLoadingErrorImage.Value = err == ViewModels.MailboxLoadingError.FailedLoadingAudio
                            ? "ic_mailbox_audio.png"
                            : "ic_mailbox_video.png";
                        MailboxLoadingErrorText.Value = Translate(
                            err == ViewModels.MailboxLoadingError.FailedLoadingAudio
                                ? "MailboxAudioFailedMessage"
                                : "MailboxVideoFailedMessage");
                        RaisePropertyChanged(() => HasVideo);
                    })
                    .DependsOn(ViewModelLifeTime);
            }
            catch (Exception ex)
            {
                // Setup failures are logged and not rethrown, so navigation continues without the
                // error wiring.
                _logger.LogException(ex, LogLevel.Error, LogCategory.Video);
            }
        }
        
        #endregion

        #region Xaml Commands/Properties

        public ReactiveProperty<EscapedCallState> State { get; }
        public ReactiveProperty<ImageSource> Preview { get; }
        public ReactiveProperty<bool?> FailedToLoadPreview { get; }
        public ReactiveProperty<bool> IsLoadingImage { get; }
        public ReactiveProperty<MailboxLoadingError> MailboxLoadingError { get; }
        public ReactiveCommand FullscreenCommand { get; }

        public ReactiveCommand PlayMailboxCommand { get; }
        public ReactiveCommand StopMailboxCommand { get; }

        public ReactiveProperty<byte[]> MailboxData { get; }
        public ReactiveProperty<string> MailboxPlayTime { get; }
        
        public ReactiveProperty<MailboxStatus> MailboxPlaybackState { get; }

        /// <summary>
        /// For a video call this is false only while Playing. For an audio call or after an error,
        /// HasVideo is false, so the thumbnail stays visible.
        /// </summary>
        public bool IsThumbnailVisible => !HasVideo || MailboxPlaybackState.Value != MailboxStatus.Playing;
        public ReactiveProperty<string> MailboxLoadingErrorImage { get; }
        public ReactiveProperty<string> MailboxLoadingErrorText { get; }

        /// <summary>
        /// A call without a camera counts as a doorbell, and LoadThumbnail skips it.
        /// </summary>
        public bool IsDoorbell => string.IsNullOrEmpty(_call.Camera);

        #endregion

        #region Navigation
        /// <summary>
        /// LoadThumbnail is not awaited. ContinueWith raises Preview whether the load succeeded or
        /// failed.
        /// </summary>
        public void Prepare(IEscapedCall parameter)
        {
            _call = parameter;
            State.Value = _call.State;
            // Without recorded media the player starts as NoMedia instead of Idle.
            MailboxPlaybackState.Value = (_call.HasMedia ? MailboxStatus.Idle : MailboxStatus.NoMedia);

            LoadThumbnail().ContinueWith(a => RaisePropertyChanged(() => Preview));
            SetViewed();
        }

        /// <summary>
        /// Reuses the preview the list item already holds and fetches only when it has none.
        /// </summary>
        public void Show(EscapedCallItem callItem)
        {
            _call = callItem.Item;
            State.Value = _call.State;
            MailboxPlaybackState.Value = (_call.HasMedia ? MailboxStatus.Idle : MailboxStatus.NoMedia);

            if (callItem.Preview != null)
            {
                Preview.Value = callItem.Preview;
            }
            else
            {
                LoadThumbnail().ContinueWith(a => RaisePropertyChanged(() => Preview));
            }
            SetViewed();
        }
        #endregion

        #region EscapedCall Direct Properties

        public int ID => _call.ID;

        /// <summary>
        /// Null or whitespace-only text, for example "  ", comes back as an empty string.
        /// </summary>
        public string Info
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(_call.Info))
                {
                    return _call.Info;
                }

                return string.Empty;
            }
        }
        public string Camera => _call.CameraName;
        /// <summary>
        /// The date and time are each formatted with a translated format string, then placed into
        /// the translated "CallListDate" template.
        /// </summary>
        public string DateString => Translate("CallListDate", _call.Date.ToString(Translate("DefaultDateFormat")), _call.Date.ToString(Translate("DefaultTimeFormat")));

        public string AcceptedBy
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(_call.AcceptedBy))
                {
                    return _call.AcceptedBy;
                }

                return string.Empty;
            }
        }

        public bool HasMedia => _call.HasMedia;

        /// <summary>
        /// A video call whose media failed to load reports false, so the view falls back to the
        /// thumbnail.
        /// </summary>
        public bool HasVideo => MediaType == EscapedCallMediaType.Video && MailboxPlaybackState != MailboxStatus.Error;

        public EscapedCallMediaType MediaType => _call.MediaType;

        #endregion

        #region Mailbox Methods

        /// <summary>
        /// Called for each playback progress tick and with zero on completion.
        /// </summary>
        public void UpdateTime(TimeSpan timeSpan)
        {
            MailboxPlayTime.Value = timeSpan.ToString("mm\\:ss");
        }

        #endregion

        #region Load Image

        private async Task LoadThumbnail()
        {
            try
            {
                // The early return still runs the finally block, so IsLoadingImage ends false and
                // FailedToLoadPreview keeps its null.
                if (IsDoorbell)
                    return;

                IsLoadingImage.Value = true;

                // Once data is cached, later calls skip the HTTP request.
                var data = _thumbnailData ?? (_thumbnailData = await _doorCallApi.GetBinaryFromHttp(_call.PreviewImagePath));

                // At least four bytes are required because index 3 is read and written next.
                if (data == null || data.Length < 4)
                {
                    throw new Exception("Http -> GetByteArrayFromHttp returned null or too short data");
                }

                // The write goes into the cached array too, so the patched byte persists across
                // reloads.
                if (data[3] != 0xE0)
                {
                    data[3] = 0xE0;
                }

                // The factory builds a new MemoryStream each time it is invoked, so the image
                // source can reopen the data.
                Preview.Value = ImageSource.FromStream(() => new MemoryStream(data));
                FailedToLoadPreview.Value = false;
            }
            catch (Exception e)
            {
                _logger.Log($"Error while loading thumbnail for ({_call?.ID}): {e.ToLongMessage()}", LogLevel.Warning);
                // Failures, including short data, are logged as warnings instead of being
                // rethrown, so the caller's ContinueWith still runs.
                FailedToLoadPreview.Value = true;
            }
            finally
            {
                IsLoadingImage.Value = false;
            }
        }
        #endregion

        /// <summary>
        /// Only the Playback subscription is disposed. A pending media download under HttpCall is
        /// left running.
        /// </summary>
        private void Stop()
        {
            Dispose(Disposables.Playback);
            MailboxPlayTime.Value = TimeSpan.Zero.ToString("mm\\:ss");
        }

        /// <summary>
        /// There are four cases: no media shows an alert, audio plays directly, video stores bytes
        /// in MailboxData, and any other type resets the error to None. Audio and video both reuse
        /// MailboxData when it is set, but only the video branch fills it.
        /// </summary>
        private void Play()
        {
            if (!_call.HasMedia)
            {
                _userDialogs.Alert(Translate("NoRecordedCall"), Translate("AlertNote"), Translate("OK"))
                    .DependsOn(this, nameof(_userDialogs));
            }
            else if (_call.MediaType == EscapedCallMediaType.Audio)
            {
                ( MailboxData.Value != null ? Observable.Return(MailboxData.Value) : _doorCallApi.GetBinaryFromHttp(_call.MediaPath) )
                    .LogError("Failed to load Mailbox Media")
                    .Schedule(CreateOn.TaskPool)
                    .Subscribe(data =>
                        {
                            // Playback goes to Loading first, switches to Playing on the first
                            // progress tick, and updates the time from Item1 on every tick. On
                            // completion the time resets to 00:00, and a playback error sets
                            // Error.
                            _audioPlayerService
                                .PlayFromByteArray(data, _settingsService.CurrentSettings.CurrentAudioSettings.TalkVolume)
                                .Prepare(() => MailboxPlaybackState.Value = MailboxStatus.Loading)
                                .DoError((Exception e) => MailboxPlaybackState.Value = MailboxStatus.Error)
                                .Schedule(NextOn.UI)
                                // After the last progress tick on the UI thread, which would set Playing again.
                                .Finally(() => MailboxPlaybackState.Value = MailboxPlaybackState.Value == MailboxStatus.Playing
                                    ? MailboxStatus.Idle
                                    : MailboxPlaybackState.Value)
                                .DoComplete(() => UpdateTime(TimeSpan.Zero))
                                .Subscribe(x =>
                                {
                                    if(MailboxPlaybackState.Value != MailboxStatus.Playing)
                                    {
                                        MailboxPlaybackState.Value = MailboxStatus.Playing;
                                    }
                                    UpdateTime(x.Item1);
                                }).DependsOn(this, Disposables.Playback);
                        }, e =>
                        {
                            // A failed download sets FailedLoadingAudio, and the Initialize
                            // subscription then shows the audio error.
                            _logger.LogException(e, LogLevel.Error, LogCategory.Audio);
                            MailboxLoadingError.Value = Core.ViewModels.MailboxLoadingError.FailedLoadingAudio;
                        })
                    .DependsOn(this, Disposables.HttpCall);
            }
            else if (_call.MediaType == EscapedCallMediaType.Video)
            {
                (MailboxData.Value != null ? Observable.Return(MailboxData.Value) : _doorCallApi.GetBinaryFromHttp(_call.MediaPath))
                    .Prepare(() => MailboxPlaybackState.Value = MailboxStatus.Loading)
                    .DoError((Exception e) => MailboxPlaybackState.Value = MailboxStatus.Error)
                    .LogError("Failed to load Mailbox Media")
                    .Schedule(CreateOn.TaskPool)
                    .Subscribe(data =>
                    {
                        // This skips assigning the same array, which happens when the cached
                        // MailboxData was replayed through Observable.Return.
                        if (MailboxData.Value != data)
                        {
                            MailboxData.Value = data;
                        }
                    }, e =>
                    {
                        // The data is cleared before the error is set, so a later Play fetches
                        // again instead of replaying nothing.
                        MailboxData.Value = null;
                        _logger.LogException(e, LogLevel.Error, LogCategory.Video);
                        MailboxLoadingError.Value = Core.ViewModels.MailboxLoadingError.FailedLoadingVideo;
                    })
                    .DependsOn(this, Disposables.HttpCall);
            }
            else
            {
                // None passes no filter in Initialize, so an unknown media type produces no
                // visible change here.
                MailboxLoadingError.Value = Core.ViewModels.MailboxLoadingError.None;
            }
        }
        
        #region Delete

        /// <summary>
        /// Only completion closes the view, with Deleted. On an error it is logged and the view
        /// stays open.
        /// </summary>
        private void Delete()
        {
            _doorCallApi.DeleteDoorCall(_call.ID)
                .SubscribeOn(NewThreadScheduler.Default).Subscribe(_ => { }, e =>
                {
                    _logger.Log($"Error while deleting call ({_call?.ID}): {e.ToLongMessage()}", LogLevel.Warning);
                }, () =>
                {
                    Return(EventAction.Deleted);
                })
                .DependsOn(this, Disposables.HttpCall);
        }
        #endregion

        #region SetViewed

        /// <summary>
        /// Calls already marked Viewed skip the request.
        /// </summary>
        private void SetViewed()
        {
            if (_call.State == EscapedCallState.Viewed)
                return;
            // On success both the shared call object and State are set to Viewed, so a later
            // SetViewed on the same call does nothing.
            _doorCallApi.SetCallViewed(_call.ID)
                .LogError()
                .SubscribeOn(NewThreadScheduler.Default)
                .Subscribe(x => State.Value = _call.State = EscapedCallState.Viewed)
                .DependsOn(this, Disposables.HttpCall);
        }

        #endregion

        /// <summary>
        /// Both the back command and Delete close the view through this method.
        /// </summary>
        private Task<bool> Return(EventAction result)
        {
            return NavigationService.Close(this,result);
        }
    }
}
