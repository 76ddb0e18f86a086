/*
 * Drives the screen for an incoming door call, from the ringing preview through the accepted call
 * to hang-up. MvvmCross calls Prepare first to store the SIP call, then Initialize connects a set
 * of reactive subscriptions. Almost all of these subscriptions are tied to ViewModelLifeTime.
 * Early media runs under the Disposables.EarlyMedia key until AcceptCommand disposes it and
 * accepts the call with an onHangup subject. Button commands for door, light, decline, cancel,
 * mute, speaker, camera choice and extra triggers go to the call control service, the door call
 * API and the call manager. Their outcomes are shown as toasts, vibration and reactive properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IPClient.Interfaces;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Extensions;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Sip;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Services.Video;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels
{
    public partial class CallViewModel : BaseNavigationViewModel, IMvxViewModel<ISipIncomingCall, IDisposable>
    {
        private const string DoorOpenFailedIcon = "ic_lock_closed.png";
        private const string DoorOpenSuccessIcon = "ic_lock_open.png";
        private const string MicrophoneMutedIcon = "ic_mic_mute.png";
        private const string LightIcon = "ic_light.png";
        private const string CustomConciergeIcon = "ic_concierge_custom.png";
        private const string MeltenexConciergeIcon = "ic_concierge_meltenex.png";

        private readonly ILogger _logger;
        private readonly ISettingsService _settingsService;
        private readonly IVariables _variables;
        private readonly ISipIncomingCallService _incomingCallService;
        private readonly IDoorCallApiService _doorCallApi;
        private readonly ICallControlService _callControlService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        private readonly IVibrationService _vibrationService;
        private readonly IVideoDecodeService _videoService;
        private readonly IGalreRo _galreRo;
        private readonly ICallManager _callManager;
        /// <summary>
        /// Its Token is passed to StartEarlyMedia, and a hang-up/decline log entry is tied to that
        /// token. The disposable itself depends on ViewModelLifeTime, so ending the view model
        /// lifetime cancels both.
        /// </summary>
        private readonly CancellationDisposable _declineDisposable;
        /// <summary>
        /// Starts with null so that GetTriggerCommand returns null for every extra button until
        /// GetExtraCommands publishes a list.
        /// </summary>
        private readonly BehaviorSubject<IEnumerable<ITrigger>> _onNewTriggers = new BehaviorSubject<IEnumerable<ITrigger>>(null);

        /// <summary>
        /// Set by Prepare and read by StartEarlyMedia, AcceptCall and DoorText, so Prepare must run
        /// before Initialize.
        /// </summary>
        private ISipIncomingCall _call;
        /// <summary>
        /// Set once when Initialize runs and again when the call is accepted; DoorText measures
        /// elapsed time from it.
        /// </summary>
        private DateTime _callAcceptTime;


        public ReactiveCommand ToggleLightCommand { get; } = new ReactiveCommand();

        public ReactiveCommand<bool> OpenDoorCommand { get; } = new ReactiveCommand<bool>();

        public ReactiveCommand<bool> CancelCallCommand { get; } = new ReactiveCommand<bool>();

        public ReactiveCommand<bool> DeclineCallCommand { get; } = new ReactiveCommand<bool>();

        public CallViewModel(
            ILogger logger,
            IVariables variables,
            ISipIncomingCallService incomingCallService,
            IDoorCallApiService doorCallApi,
            ICallControlService callControlService,
            IDeviceInfoService deviceInfoService,
            IUserDialogs userDialogs,
            IVibrationService vibrationService,
            IVideoDecodeService videoService,
            ISettingsService settingsService,
            IMvxLogProvider logProvider,
            IPermissionService permissionSerivce,
            IMvxNavigationService navigationService,
            IGalreRo galreRo,
            ICallManager callManager)
            : base(logProvider, navigationService)
        {
            _videoService = videoService;
            _galreRo = galreRo;
            _callManager = callManager;
            _userDialogs = userDialogs;
            _settingsService = settingsService;
            _deviceInfoService = deviceInfoService;
            _callControlService = callControlService;
            _variables = variables;
            _permissionService = permissionSerivce;
            _logger = logger;
            _incomingCallService = incomingCallService;
            _doorCallApi = doorCallApi;
            _vibrationService = vibrationService;
            Title = Translate("IncomingCall");
            // Tying the token source to ViewModelLifeTime means early media is cancelled when the
            // view model lifetime ends.
            _declineDisposable = new CancellationDisposable().DependsOn(ViewModelLifeTime);
            SignalState = new ReactiveProperty<CallSignalState>(this, nameof(SignalState), CallSignalState.Initializing);
            // The action is empty because the subscribers in AcceptCall and UpdateCallTime do the
            // accept work. The can-execute check turns false once HasAcceptedCall is set.
            AcceptCommand = new ReactiveCommand(() => { }, () => !HasAcceptedCall);
            HasAcceptedCall = new ReactiveProperty<bool>(this, nameof(HasAcceptedCall));
            IsMuted = new ReactiveProperty<bool>(this, nameof(IsMuted));
            // Only forwards the flag to the service; IsMuted is updated afterwards from
            // OnMicrophoneMuted, not here.
            MuteCommand = new ReactiveCommand<bool>(callControlService.Mute);
            SpeakerMode = new ReactiveProperty<SpeakerMode>(this, nameof(SpeakerMode), Services.Call.SpeakerMode.HandsFree);
            // true selects HandsFree and false selects PhoneSpeaker; the SpeakerMode property
            // follows later through OnSpeakerModeChanged.
            ToggleSpeakerModeCommand = new ReactiveCommand<bool>(
            x => _callControlService.ChangeSpeaker(x

            ? Services.Call.SpeakerMode.HandsFree : Services.Call.SpeakerMode.PhoneSpeaker)
            );
            OptionsVisible = new ReactiveProperty<bool>(this, nameof(OptionsVisible));
            OptionsCommand = new ReactiveCommand(() => OptionsVisible.Value = !OptionsVisible);
            // Closes the options panel and flips the camera list. OnChangedCamera runs this after
            // a selection, which closes a list that was open.
            CameraSwitchCommand = new ReactiveCommand(() =>
            {
                OptionsVisible.Value = false;
                CameraListVisible.Value = ! CameraListVisible.Value;
            });
            CameraButtonVisible = new ReactiveProperty<bool>(this, nameof(CameraButtonVisible));
            CameraListVisible = new ReactiveProperty<bool>(this, nameof(CameraListVisible));
            CameraSelectedCommand = new ReactiveCommand<ICameraData>(OnChangedCamera);
            AcceptPrivateCommand = new ReactiveCommand(
                AcceptPrivateCommandAction);
        }

        void IMvxViewModel<ISipIncomingCall>.Prepare(ISipIncomingCall parameter)
        {
            _call = parameter;
        }

        /// <summary>
        /// The order of the steps matters. Early media starts before its timeout check. AcceptCall
        /// and UpdateCallTime subscribe to AcceptCommand before
        /// AutoAcceptCallWhenCallPreviewIsDisabled may execute it. If any step throws, the steps
        /// after it are skipped and the exception is only logged.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            try
            {
                CanGoBack.Value = true;
                _callAcceptTime = DateTime.Now;
                // Resets mute and speaker to their defaults before OnMicrophoneMuted and
                // OnSpeakerModeChanged start mirroring the service state.
                _callControlService.Mute(false);
                _callControlService.ChangeSpeaker(Services.Call.SpeakerMode.HandsFree);

                StartEarlyMedia();
                CheckForEarlyMediaTimeout();

                OnSpeakerModeChanged();
                OnMicrophoneMuted();
                AcceptCall();
                CancelCall();
                DeclineCall();
                SubscribeOnCallEndedToGoBack();
                UpdateCallTime();
                ReactToVideoDelays();
                ToggleLight();
                OnLightToggled();
                OnOpenDoor();
                OpeningDoorSuccessful();
                OpeningDoorFailed();
                GetExtraCommands();
                UpdateListOfExtraCommands();
                GetCameras();
                AutoAcceptCallWhenCallPreviewIsDisabled();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
            finally
            {
                _logger.Log("loaded", category: LogCategory.LifeCycle);
            }
        }

        /// <summary>
        /// With video preview turned off in the general settings, the call is accepted as soon as
        /// the screen loads, with no preview stage.
        /// </summary>
        private void AutoAcceptCallWhenCallPreviewIsDisabled()
        {
            if (!_settingsService.CurrentSettings.CurrentGeneralSettings.HasVideoPreview)
            {
                AcceptCommand.Execute();
            }
        }

        /// <summary>
        /// Waits for the first SignalState other than Initializing. ReactToVideoDelays sets Ok on a
        /// video sample, and StartEarlyMedia sets NoSignal when early media ends. If neither
        /// happens within EarlyMediaTimeout, an error toast is shown and the exception logged; a
        /// state that does arrive is ignored.
        /// </summary>
        private void CheckForEarlyMediaTimeout()
        {
            SignalState
                .Where(x => x != CallSignalState.Initializing)
                .Take(1)
                .Timeout(_variables.EarlyMediaTimeout,
                        Observable.Throw<CallSignalState>(new TimeoutException($"could not load cameras in time {_variables.EarlyMediaTimeout}")))
                .Subscribe(_ => { },
                    (Exception err) =>
                    {
                        _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError")));
                        _logger.LogException(err);
                    })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Reacts to door-opened events reported by the call control service with a success
        /// vibration and toast. OpeningDoorSuccessful only logs the outcome of the request it
        /// sends.
        /// </summary>
        private void OnOpenDoor()
        {
            _callControlService.OnOpenDoor()
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(_ =>
                {
                    _vibrationService.Vibrate(VibrationType.Success);
                    ShowToast(DoorOpenSuccessIcon, Translate("DoorOpened"));
                })
                .DependsOn(ViewModelLifeTime);
        }

        private void OnLightToggled()
        {
            _callControlService.OnLightToggled()
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(_ =>
                {
                    ShowToast(LightIcon, Translate("LightSwitched"));
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Mirrors the service's mute state into IsMuted, on the task pool.
        /// </summary>
        private void OnMicrophoneMuted()
        {
            _callControlService.OnMicrophoneMuted()
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(muted =>
                {
                    IsMuted.Value = muted;
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Mirrors the service's speaker mode into SpeakerMode, so the toggle command never sets it
        /// directly.
        /// </summary>
        private void OnSpeakerModeChanged()
        {
            _callControlService.OnSpeakerModeChanged()
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(newMode =>
                {
                    SpeakerMode.Value = newMode;
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Stores every received list in Cameras before filtering, so Cameras is set even for a
        /// single camera. The Where assigns CameraButtonVisible to Count &gt; 1 and passes only
        /// those lists on. For example, one camera hides the button and nothing reaches the logging
        /// steps. Lists that pass are flattened into single cameras, each logged, with nulls
        /// dropped. The Timeout fails the chain when the source produces no value within
        /// EarlyMediaTimeout.
        /// </summary>
        private void GetCameras()
        {
            _doorCallApi.GetCameras()
                .Do(cameras =>
                {
                    Cameras = cameras;
                    RaisePropertyChanged(() => Cameras);
                })
                .Where(x => CameraButtonVisible.Value = x.Count > 1)
                .SelectMany(x => x)
                .LogError(_logger, TAG: nameof(GetCameras), category: LogCategory.Network)
                .LogOnNext(_logger, cam => $"{GetType()} showing camera {cam.Name}",
                    TAG: nameof(GetCameras), category: LogCategory.Network)
                .WhereNotNull()
                .Timeout(_variables.EarlyMediaTimeout,
                    Observable.Throw<ICameraData>(new TimeoutException($"could not load cameras in time {_variables.EarlyMediaTimeout}")))
                .Schedule(NextOn.TaskPool)
                .Subscribe(_ => { },
                    (Exception error) =>
                    {
                        _logger.LogException(error);

                        // On error the exception is logged and a one-second error toast shown; the
                        // camera list keeps whatever value was last stored.
                        _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("Error"), TimeSpan.FromSeconds(1)));
                    },
                    () =>
                    {
                        // Completion only warns when no list arrived or the list was empty.
                        if (Cameras == null || Cameras.Count == 0)
                        {
                            _logger
                                .Log("could not get cameras", LogLevel.Warning, category: LogCategory.Network);
                        }
                    })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Collects the gateway's extra triggers (door and light have their own buttons) into one
        /// list and publishes it for the three extra buttons.
        /// </summary>
        private void GetExtraCommands()
        {
            // Aggregate emits the collected list only when GetTriggers completes. An empty
            // sequence publishes an empty list, so all three extra buttons become null. An error
            // is only logged and leaves the subject at null.
            _callControlService.GetTriggers()
                .Aggregate(new List<ITrigger>(), (l, x) =>
                {
                    l.Add(x);
                    return l;
                })
                .Subscribe(_onNewTriggers.OnNext, err => _logger.LogException(err, category: LogCategory.Network))
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Each non-null list makes bindings re-read the three ExtraCommand properties, which build
        /// fresh commands from the new list.
        /// </summary>
        private void UpdateListOfExtraCommands()
        {
            _onNewTriggers
                .WhereNotNull()
                .Subscribe(triggers =>
                {
                    RaisePropertyChanged(() => ExtraCommand1);
                    RaisePropertyChanged(() => ExtraCommand2);
                    RaisePropertyChanged(() => ExtraCommand3);
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// On the UI thread, true asks the call manager to cancel the call, and only a thrown
        /// exception leads to the failure toast. false never reaches the call manager: it vibrates
        /// and shows the same failure toast.
        /// </summary>
        private void CancelCall()
        {
            CancelCallCommand
                .Schedule(NextOn.UI)
                .Subscribe(success =>
                {
                    if (success)
                    {
                        try
                        {
                            _callManager.HandleCancelCall(true);
                        }
                        catch (Exception error)
                        {
                            _logger.LogException(error);

                            ShowToast(DoorOpenFailedIcon, Translate("CancelCallFailed"));
                        }
                    }
                    else
                    {
                        _vibrationService.Vibrate(VibrationType.Alert);

                        ShowToast(DoorOpenFailedIcon, Translate("CancelCallFailed"));
                    }
                })
                .DependsOn(this);
        }

        /// <summary>
        /// Every value, true or false, makes the call manager ignore the call. AcceptCall
        /// separately turns true values into the hang-up signal for an accepted call.
        /// </summary>
        private void DeclineCall()
        {
            DeclineCallCommand
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(success =>
                {
                    _callManager.HandleIgnoreCall();
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Any end of call reported by the call manager navigates back.
        /// </summary>
        private void SubscribeOnCallEndedToGoBack()
        {
            _callManager.CallEnded
                .Subscribe(_ =>
                {
                    GoBackCommand.Execute();
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// false values never call the service; they only give alert feedback for a failed door
        /// opening.
        /// </summary>
        private void OpeningDoorFailed()
        {
            OpenDoorCommand
                .Where(x => !x)
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(
                    _ =>
                    {
                        _vibrationService.Vibrate(VibrationType.Alert);

                        ShowToast(DoorOpenFailedIcon, Translate("DoorOpenFailed"));
                    },
                    (Exception err) =>
                    {
                        _logger.LogException(err, category: LogCategory.Network);
                    })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Each true value sends its own OpenDoor request. The error is caught per request, so one
        /// failure shows feedback without ending this subscription or later presses.
        /// </summary>
        private void OpeningDoorSuccessful()
        {
            OpenDoorCommand
                .Where(x => x)
                .SelectMany(_ => _callControlService.OpenDoor()
                    .Catch<Unit, Exception>(err =>
                    {
                        _logger.LogException(err, category: LogCategory.Network);
                        _vibrationService.Vibrate(VibrationType.Alert);
                        ShowToast(DoorOpenFailedIcon, Translate("DoorOpenFailed"));
                        return Observable.Empty<Unit>();
                    }))
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(
                    _ =>
                    {
                        _logger.Log("door opened", category: LogCategory.Network);
                    },
                    (Exception err) =>
                    {
                        _logger.LogException(err, category: LogCategory.Network);
                    })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Each press sends a ToggleLight request. Errors are caught per request with a short
        /// toast, so the command keeps working after a failure.
        /// </summary>
        private void ToggleLight()
        {
            ToggleLightCommand
                .SelectMany(_ => _callControlService.ToggleLight()
                    .Catch<Unit, Exception>(err =>
                    {
                        _logger.LogException(err, category: LogCategory.Network);
                        _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("Error"), TimeSpan.FromSeconds(1)));
                        return Observable.Empty<Unit>();
                    }))
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(_ =>
                {
                    _logger.Log("light toggled", category: LogCategory.Network);
                },
                (Exception err) =>
                {
                    _logger.LogException(err, category: LogCategory.Network);
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// If no video sample arrives for five seconds, Timeout raises an error. DoError shows a
        /// toast and sets NoVideo unless that flag is already set, then Retry subscribes again and
        /// restarts the timer. For example, if samples stop at 0 s, toasts appear at 5 s and 10 s,
        /// and the next sample sets SignalState back to Ok.
        /// </summary>
        private void ReactToVideoDelays()
        {
            _videoService.OnNewSample()
                .Timeout(TimeSpan.FromSeconds(5), Schedulers.TaskPool)
                .DoError(_ =>
                {
                    _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextVideoAudioError")));

                    if (!SignalState.Value.HasFlag(CallSignalState.NoVideo))
                    {
                        SignalState.Value = CallSignalState.NoVideo;
                    }
                })
                .Retry()
                .Where(_ => SignalState != CallSignalState.Ok)
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(_ =>
                {
                    SignalState.Value = CallSignalState.Ok;
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// After the first accept, the accept time is reset. DoorText is then refreshed at once
        /// (StartWith(0)) and every second after, so the shown duration counts from acceptance.
        /// </summary>
        private void UpdateCallTime()
        {
            AcceptCommand
                .Take(1)
                .Do(_ => _callAcceptTime = DateTime.Now)
                .SelectMany(_ => Observable.Interval(TimeSpan.FromSeconds(1))
                    .StartWith(0))
                .Subscribe(_ => RaisePropertyChanged(() => DoorText))
                .DependsOn(ViewModelLifeTime);
        }

        private void AcceptCall()
        {
            // Fires once when DeclineCallCommand gets true, or when the lifetime ends through the
            // Disposable below, which also completes it. AcceptIncomingCall receives it as the
            // signal to end the accepted call.
            var onHangup = new Subject<Unit>();

            DeclineCallCommand
                .WhereIsTrue()
                .AsUnit()
                .Subscribe(onHangup)
                .DependsOn(ViewModelLifeTime);

            Disposable
                .Create(() =>
                {
                    onHangup.OnNext(Unit.Default);
                    onHangup.OnCompleted();
                })
                .DependsOn(ViewModelLifeTime);

            // Only the first accept counts. It disposes the early media subscription before the
            // call is taken over, updates title and state, and tells the call manager. It then
            // requests permissions, fetches the account and accepts the call. An error shows a
            // connection toast and goes back; normal completion, meaning the call ended, also goes
            // back.
            AcceptCommand
                .Take(1)
                .Do(_ => Dispose(Disposables.EarlyMedia))
                .Do(_ => Title = Translate("ActiveCall"))
                .Do(_ => HasAcceptedCall.Value = true)
                .LogOnNext("CALL ACCEPTED", category: LogCategory.SipCall)
                .Do(_ => RaisePropertyChanged(() => HasAcceptedCallOnPhone))
                .Do(_ => RaisePropertyChanged(() => HasAcceptedCallOrIsNoPhone))
                .Do(_ => _callManager.HandleAcceptCall())
                .SelectMany(_ => Observable.FromAsync(async () =>
                {
                    var hasPermissions = await _permissionService.RequestSipPermissions();

                    // Warns when the permission result has no microphone entry or the entry is
                    // denied; the call is still accepted without it.
                    if (!hasPermissions.Any(x => x.permission == PermissionType.Microphone)
                        || !hasPermissions.FirstOrDefault(x => x.permission == PermissionType.Microphone).isAllowed)
                    {
                        ShowToast(MicrophoneMutedIcon
                            , Translate("MicrophoneMutedWarning"), TimeSpan.FromSeconds(7));
                    }

                    return Unit.Default;
                }))
                .SelectMany(_ => _galreRo.GetDoorCallAccount())
                .SelectMany(account => _incomingCallService.AcceptIncomingCall(account, _call, onHangup))
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(_ => { },
                        (Exception e) =>
                        {
                            _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError")));
                            _logger.Log("CALL ENDED (caused by error)", LogLevel.Warning, category: LogCategory.SipCall);

                            GoBackCommand.Execute();
                        },
                        () =>
                        {
                            _logger.Log("CALL ENDED", category: LogCategory.SipCall);

                            GoBackCommand.Execute();
                        })
                .DependsOn(ViewModelLifeTime);
        }

        private void StartEarlyMedia()
        {
            // Each early media end reason is handled in turn. CallAlreadyTaken closes this view
            // model, handing back the toast as the IDisposable result. Gateway end or hang-up
            // navigates back. Any other reason only marks NoSignal and is logged.
            _galreRo.GetDoorCallAccount()
                .SelectMany(account => _incomingCallService.StartEarlyMedia(account, _call, _declineDisposable.Token))
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Subscribe(reason =>
                {
                    if (reason == CallEndReason.CallAlreadyTaken)
                    {
                        var toast = _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(Translate("CallTakenByOtherClient"), TimeSpan.FromSeconds(5)));

                        NavigationService.Close(this, toast);

                        return;
                    }

                    if (reason == CallEndReason.EndByGateway || reason == CallEndReason.Hangup)
                    {
                        GoBackCommand.Execute();
                        return;
                    }

                    SignalState.Value = CallSignalState.NoSignal;

                    _logger.Log($"Early Media ended ({reason})", category: LogCategory.SipCall);
                },
                (Exception e) =>
                {
                    _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError")));
                    _logger.LogException(e);

                    SignalState.Value = CallSignalState.NoSignal;
                },
                () =>
                {
                    _logger.Log("EARLY MEDIA over", category: LogCategory.SipCall);
                })
                .DependsOn(this, Disposables.EarlyMedia);

            // Runs when the decline token is cancelled and logs HANGUP or DECLINED depending on
            // whether the call was accepted at that moment.
            Disposable
                .Create(() => _logger.Log("CALL " + (HasAcceptedCall ? "HANGUP" : "DECLINED"), category: LogCategory.SipCall))
                .DependsOn(_declineDisposable.Token);
        }

        public ReactiveProperty<CallSignalState> SignalState { get; }

        public ReactiveProperty<bool> HasAcceptedCall { get; }
        public bool IsPhone => _deviceInfoService.IsPhone;

        /// <summary>
        /// Both derived flags change only with HasAcceptedCall, so AcceptCall raises their change
        /// notifications by hand.
        /// </summary>
        public bool HasAcceptedCallOnPhone => HasAcceptedCall && IsPhone;
        public bool HasAcceptedCallOrIsNoPhone => HasAcceptedCall || !IsPhone;

        public ReactiveProperty<bool> IsMuted { get; }

        public ReactiveProperty<SpeakerMode> SpeakerMode { get; }

        public ReactiveCommand AcceptCommand { get; }

        public ReactiveCommand AcceptPrivateCommand { get; }

        /// <summary>
        /// Switches to the phone speaker before accepting, overriding the HandsFree default set in
        /// Initialize.
        /// </summary>
        private void AcceptPrivateCommandAction()
        {
            _callControlService.ChangeSpeaker(Services.Call.SpeakerMode.PhoneSpeaker);
            AcceptCommand.Execute();
        }

        public ReactiveCommand<bool> ToggleSpeakerModeCommand { get; }

        public ReactiveCommand<bool> MuteCommand { get; }

        public ReactiveProperty<bool> OptionsVisible { get; }
        public ReactiveCommand OptionsCommand { get; }

        public ReactiveProperty<bool> CameraButtonVisible { get; set; }
        public ReactiveProperty<bool> CameraListVisible { get; set; }

        public ReactiveCommand CameraSwitchCommand { get; }

        public ReactiveUiCommand ExtraCommand1 => GetTriggerCommand(0);
        public ReactiveUiCommand ExtraCommand2 => GetTriggerCommand(1);
        public ReactiveUiCommand ExtraCommand3 => GetTriggerCommand(2);

        public IObservable<IEnumerable<ITrigger>> Triggers => _onNewTriggers;

        /// <summary>
        /// Takes the trigger at the given index from the current list, or returns null when the
        /// list is null or shorter. For example, with two triggers ExtraCommand3 is null. Each read
        /// builds a new command that calls the trigger by Id and subscribes at once. The icon
        /// depends on whether IconHint lower-cases to "s", and the label is the translated trigger
        /// name.
        /// </summary>
        private ReactiveUiCommand GetTriggerCommand(int index) => _onNewTriggers.Value?
            .Where((x, i) => i == index)
            .Select(x => new ReactiveUiCommand(() => _doorCallApi.CallTrigger(x.Id)
                .LogComplete($"Trigger {x.Id} '{x.Name}' called", LogLevel.Debug)
                .Subscribe())
            {
                Icon = x.IconHint.ToLower() == "s" ? MeltenexConciergeIcon : CustomConciergeIcon,
                Label = Translate(x.Name)
            })
            .FirstOrDefault();

        public IList<ICameraData> Cameras { get; private set; }
        public ReactiveCommand<ICameraData> CameraSelectedCommand { get; }

        /// <summary>
        /// Asks the API to switch to the chosen camera by ID and logs any error. The request runs
        /// under the SelectingCamera key, and CameraSwitchCommand then closes the open list.
        /// </summary>
        private void OnChangedCamera(ICameraData cameraData)
        {
            _logger.Log("Camera selected " + cameraData.ID + " " + cameraData?.Name, category: LogCategory.Network);
            _doorCallApi.SelectCamera(cameraData.ID)
                .LogError(_logger, category: LogCategory.Network)
                .Subscribe()
                .DependsOn(this, Disposables.SelectingCamera);

            CameraSwitchCommand.Execute();
        }

        public string DoorText
        {
            get
            {
                // Uses only the Minutes and Seconds parts, two digits each. For example, 75 s
                // gives "01:15", while 1 h 2 min 5 s gives "02:05" because hours are dropped.
                var callTime = DateTime.Now - _callAcceptTime;
                var timeString = $"{callTime.Minutes:D2}:{callTime.Seconds:D2}";

                return _call.RemoteContactName + " - " + timeString;
            }
        }

        /// <summary>
        /// Gives the same value as IsPhone, under a name for speaker-related bindings.
        /// </summary>
        public bool HasPhoneSpeaker => _deviceInfoService.IsPhone;

        /// <summary>
        /// Keys that name the subscriptions registered with DependsOn and disposed through Dispose.
        /// </summary>
        enum Disposables
        {
            EarlyMedia,
            SelectingCamera,
            Dialog
        }
    }
}
