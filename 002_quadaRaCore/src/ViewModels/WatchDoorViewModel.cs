/*
 * Runs a live door-station watch session: Initialize loads the door-call account, cameras and
 * triggers, picks a camera, starts an outgoing call to it, and moves SignalState forward as
 * decoded video frames arrive. User actions such as open door, light, camera switch and triggers
 * go out through the call control and door-call API services. Success feedback for the door and
 * the light comes from separate observables, not from the request results. A half-second timer
 * shows the camera name with the elapsed time, and a second timer leaves the page when the
 * configured maximum watch time is reached.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IPClient.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Navigation.Destinations;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Services.Video;
using quadaRa.Core.Utils;
using LanteVio.Protocols.SIP;

namespace quadaRa.Core.ViewModels
{
    public class WatchDoorViewModel : BaseNavigationViewModel,
        IMvxViewModel<Unit, IDisposable>
    {
        #region Constants

        private const string DoorOpenFailedIcon = "ic_lock_closed.png";
        private const string DoorOpenSuccessIcon = "ic_lock_open.png";
        private const string LightIcon = "ic_light.png";
        private const string CustomConciergeIcon = "ic_concierge_custom.png";
        private const string LanriRaIcon = "ic_cyvatro.png";

        #endregion

        /// <summary>
        /// Names the slot under which OnChangedCamera registers its SelectCamera subscription with
        /// DependsOn.
        /// </summary>
        private enum Disposables
        {
            ChangingCamera,
        }

        private readonly ILogger _logger;
        private readonly IVariables _variables;
        private readonly ISipOutgoingCallService _callService;
        private readonly ICallControlService _callControlService;
        private readonly IUserDialogs _userDialogs;
        private readonly IVibrationService _vibrationService;
        private readonly IAccountManager _accountManager;
        private readonly IDoorCallApiService _doorCallApi;
        private readonly IGalreRo _galreRo;

        /// <summary>
        /// Set near the end of Initialize, just before StartTimer. The elapsed-time tick
        /// dereferences it with the null-forgiving operator, so it must be assigned before the
        /// timer starts.
        /// </summary>
        private DateTime? _pageLoadedTimestamp;
        private readonly IVideoDecodeService _videoService;
        /// <summary>
        /// Starts as the translated "CameraOnly" text. It is replaced by the camera name when the
        /// call is prepared or a camera selection request succeeds, and the timer reads it on every
        /// tick.
        /// </summary>
        private string _cameraName;
        public ReactiveProperty<string> DoorstationAndTime { get; set; }
        public MvxAsyncCommand LightCommand { get; set; }
        public ReactiveProperty<bool> TriggerButtonVisible { get; set; }
        public ReactiveProperty<bool> TriggerListVisible { get; set; }

        /// <summary>
        /// The bool parameter picks the path. True sends an open-door request, while false sends
        /// nothing and only shows the failure vibration and toast. Both paths are subscribed in
        /// Initialize.
        /// </summary>
        public ReactiveCommand<bool> OpenDoorCommand { get; } = new ReactiveCommand<bool>();
        /// <summary>
        /// Starts at null so GetTriggerCommand can read the current value synchronously. Null means
        /// the triggers have not been loaded, and then all three ExtraCommand properties return
        /// null.
        /// </summary>
        private readonly BehaviorSubject<IEnumerable<ITrigger>?> _onNewTriggers =
            new BehaviorSubject<IEnumerable<ITrigger>?>(null);

        public WatchDoorViewModel(ILogger logger, IVariables variables, IUserDialogs userDialogs,
            ICallControlService callControlService, ISipOutgoingCallService callService,
            IVideoDecodeService videoService, IVibrationService vibrationService, IMvxLogProvider logProvider,
            IMvxNavigationService navigationService, ISettingsService settingsService, IGalreRo galreRo,
            IAccountManager accountManager, IDoorCallApiService doorCallApi)
            : base(logProvider, navigationService)
        {
            _videoService = videoService;
            _userDialogs = userDialogs;
            _callControlService = callControlService;
            _variables = variables;
            _logger = logger;
            _callService = callService;
            _vibrationService = vibrationService;
            _accountManager = accountManager;
            _doorCallApi = doorCallApi;
            _galreRo = galreRo;
            // Initializing until the call pipeline fails (NoSignal), the first decoded frame
            // arrives (Ok), or the video stream errors (NoVideo).
            SignalState = new ReactiveProperty<CallSignalState>(this, nameof(SignalState),
                CallSignalState.Initializing);
            Title = Translate("WatchDoor");
            _cameraName = Translate("CameraOnly");
            DoorstationAndTime =
                new ReactiveProperty<string>(this, nameof(DoorstationAndTime), string.Empty);
            CameraButtonVisible =
                new ReactiveProperty<bool>(this, nameof(CameraButtonVisible), false);
            CameraListVisible = new ReactiveProperty<bool>(this, nameof(CameraListVisible), false);
            CameraSelectedCommand = new ReactiveCommand<ICameraData>(OnChangedCamera);
            // Hides the options panel and toggles the camera list. OnChangedCamera also runs it to
            // close the list after a camera is picked.
            CameraSwitchCommand = new ReactiveCommand(() =>
            {
                OptionsVisible.Value = false;
                CameraListVisible.Value = !CameraListVisible.Value;
            });

            TriggerButtonVisible = new ReactiveProperty<bool>(this, nameof(TriggerButtonVisible), false);

            TriggerListVisible = new ReactiveProperty<bool>(this, nameof(TriggerListVisible), false);

            LightCommand = new MvxAsyncCommand(OnLightTriggered);
            OptionsVisible = new ReactiveProperty<bool>(this, nameof(OptionsVisible), false);
            CanOpenDoor = new ReactiveProperty<bool>(this, nameof(CanOpenDoor), false);
            OptionsCommand = new ReactiveCommand(() => { OptionsVisible.Value = !OptionsVisible.Value; });
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            CanGoBack.Value = true;

            // Aggregate collects every trigger into one list and emits it only when GetTriggers
            // completes. If an error comes first, only a toast is shown and _onNewTriggers stays
            // null, so no extra trigger buttons appear.
            _callControlService.GetTriggers()
                .Aggregate(new List<ITrigger>(), (l, x) =>
                {
                    l.Add(x);
                    return l;
                })
                .Subscribe(_onNewTriggers.OnNext, err =>
                {
                    _userDialogs.Toast(
                        ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                            TimeSpan.FromSeconds(1)));
                    _logger.LogException(err, category: LogCategory.Network);
                });

            // OnOpenDoor is confirmation from the call control service, separate from the OpenDoor
            // request below, so success feedback appears only when that confirmation arrives.
            _callControlService.OnOpenDoor()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(a =>
                {
                    _vibrationService.Vibrate(VibrationType.Success);
                    ShowToast(DoorOpenSuccessIcon, Translate("DoorOpened"));
                });

            _galreRo.GetDoorCallAccount()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(account =>
                {
                    // Door opening is allowed only when the account's features include DoorOpen.
                    CanOpenDoor.Value = account.Features.Any(x => x == Feature.DoorOpen);
                }, err =>
                {
                    _userDialogs.Toast(
                        ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                            TimeSpan.FromSeconds(1)));
                    _logger.LogException(err);
                });

            // The BehaviorSubject replays its current value (null at first) on subscribe, and each
            // new list raises change notifications so bindings re-read the three trigger commands.
            _onNewTriggers
                .Subscribe(triggers =>
                {
                    RaisePropertyChanged(() => ExtraCommand1);
                    RaisePropertyChanged(() => ExtraCommand2);
                    RaisePropertyChanged(() => ExtraCommand3);
                });

            // True sends the open request. An error is reported and the subscription is renewed,
            // so later presses still send requests.
            OpenDoorCommand.Where(a => a)
                .SelectMany(a => _callControlService.OpenDoor())
                .ObserveOn(SynchronizationContext.Current)
                .Do(_ => { }, err =>
                {
                    _userDialogs.Toast(
                        ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                            TimeSpan.FromSeconds(1)));
                    _logger.LogException(err, category: LogCategory.Network);
                })
                .Retry()
                .Subscribe(a =>
                {
                    _logger.Log("door opened", category: LogCategory.Network);
                }, err =>
                {
                    _userDialogs.Toast(
                        ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                            TimeSpan.FromSeconds(1)));
                    _logger.LogException(err, category: LogCategory.Network);
                });

            // A false press sends no request. It only gives the alert vibration and the
            // failed-to-open toast.
            OpenDoorCommand.Where(a => a == false)
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(a =>
                {
                    _vibrationService.Vibrate(VibrationType.Alert);
                    ShowToast(DoorOpenFailedIcon, Translate("DoorOpenFailed"));
                }, err =>
                {
                    _userDialogs.Toast(
                        ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                            TimeSpan.FromSeconds(1)));
                    _logger.LogException(err, category: LogCategory.Network);
                });

            // Fetches the account and pairs it with the camera list, then publishes Cameras. The
            // switch button shows only when there are two or more cameras. The camera whose ID
            // equals LastUsedCameraId is preferred, falling back to the first. For example, with
            // IDs 3 and 7 and a last-used ID of 7, camera 7 is chosen; with a last-used ID of 9,
            // camera 3 is chosen. The account is then fetched again to start the call, and
            // _cameraName is set in Prepare.
            _galreRo.GetDoorCallAccount()
                .SelectMany(account => _doorCallApi.GetCameras().Select(c => (c, account)))
                .ObserveOn(SynchronizationContext.Current)
                .Do(x =>
                {
                    Cameras = x.Item1;
                    RaisePropertyChanged(() => Cameras);
                })
                .Do(x =>
                {
                    CameraButtonVisible.Value = x.Item1.Count > 1;
                })
                .Select(x => x.Item1.FirstOrDefault(c => c.ID == x.Item2.LastUsedCameraId) ??
                             x.Item1.FirstOrDefault())
                .LogNext(_logger, cam => $"{GetType()} showing watch-door for camera {cam.Name}")
                .SelectMany(camera => _galreRo.GetDoorCallAccount()
                    .SelectMany(account => _callService.StartCall(account, camera.ID)
                        .Prepare(() => { _cameraName = camera.Name; })))
                .Subscribe(_ => { }, e =>
                    {
                        // Any failure in this pipeline marks the signal as lost. A SIP BusyHere
                        // status shows the busy dialog, whose OK leaves the page. Every other
                        // error shows a toast and navigates back at once. Normal completion also
                        // navigates back.
                        SignalState.Value = CallSignalState.NoSignal;
                        if (e is SipWatchdoorCallException sipException &&
                            sipException.Status.Equals(SIPStatus.BusyHere))
                        {
                            ShowWatchDoorBusyErrorDialog();
                            return;
                        }

                        _userDialogs.Toast(
                            ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionCouldNotBeCreated"),
                                TimeSpan.FromSeconds(1)));
                        GoBackCommand.Execute();
                    },
                    () => { GoBackCommand.Execute(); })
                .DependsOn(this);

            // The filter lets a frame through only while the state is not already Ok, so the first
            // frame after any other state sets Ok once instead of on every frame. A stream error
            // sets NoVideo and shows a toast.
            _videoService.FrameDecoded.ObserveOn(SynchronizationContext.Current)
                .Where(a => (CallSignalState) SignalState != CallSignalState.Ok)
                .Subscribe(a =>
                {
                    SignalState.Value = CallSignalState.Ok;
                },
                    err =>
                    {
                        SignalState.Value = CallSignalState.NoVideo;
                        _userDialogs.Toast(
                            ToastConfigUtils.CreateErrorConfig(Translate("ToastTextVideoAudioError"),
                                TimeSpan.FromSeconds(2)));
                    });

            _callControlService.OnLightToggled()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(a =>
                {
                    ShowToast(LightIcon, Translate("LightSwitched"));
                });

            // Must precede StartTimer, whose first tick fires immediately and reads this
            // timestamp.
            _pageLoadedTimestamp = DateTime.Now;
            StartTimer();
        }

        public ReactiveProperty<bool> OptionsVisible { get; }

        public ReactiveProperty<bool> CanOpenDoor { get; }

        public ReactiveCommand OptionsCommand { get; set; }

        public ReactiveCommand CameraSwitchCommand { get; }

        public ReactiveUiCommand ExtraCommand1 => GetTriggerCommand(0);

        public ReactiveUiCommand ExtraCommand2 => GetTriggerCommand(1);

        public ReactiveUiCommand ExtraCommand3 => GetTriggerCommand(2);

        public IObservable<IEnumerable<ITrigger>?> Triggers => _onNewTriggers;

        /// <summary>
        /// Takes the trigger at the given position (0 to 2 for the three extra commands) from the
        /// current list. It returns null when the list is null or holds no item at that index. Each
        /// property read builds a new command, and running it calls CallTrigger with the trigger's
        /// Id and only logs errors.
        /// </summary>
        private ReactiveUiCommand? GetTriggerCommand(int index)
        {
            var triggers = _onNewTriggers.Value;
            if (triggers == null)
                return null;
            var trigger = triggers
                .Where((x, i) => i == index)
                .Select(x => new ReactiveUiCommand(()
                        => _doorCallApi.CallTrigger(x.Id)
                            .LogComplete($"Trigger {x.Id} '{x.Name}' called", LogLevel.Debug)
                            .Subscribe(_ => { }, err =>
                            {
                                _logger.LogException(err, category: LogCategory.Network);
                            }))
                {
                    // An IconHint of "s", in either case, selects the LanriRa icon; every other
                    // hint uses the custom concierge icon.
                    Icon = x.IconHint.ToLower() == "s" ? LanriRaIcon : CustomConciergeIcon,
                    Label = Translate(x.Name)
                })
                .FirstOrDefault();
            return trigger;
        }

        #region CameraControl

        public ReactiveProperty<bool> CameraButtonVisible { get; set; }

        public ReactiveProperty<bool> CameraListVisible { get; set; }

        public IList<ICameraData>? Cameras { get; private set; }

        public ReactiveCommand<ICameraData> CameraSelectedCommand { get; }

        /// <summary>
        /// Sends the camera selection to the API, and _cameraName changes only when that request
        /// emits. The last-used camera ID is written to the first active account and saved right
        /// away, whatever the request's outcome. CameraSwitchCommand then toggles the list closed,
        /// which assumes the list was open when the camera was picked.
        /// </summary>
        private void OnChangedCamera(ICameraData cameraData)
        {
            _logger.Log($"Camera selected {cameraData.Name}", category: LogCategory.Network);
            _doorCallApi.SelectCamera(cameraData.ID)
                .LogError(_logger, category: LogCategory.Network)
                .Subscribe(_ => { _cameraName = cameraData.Name; })
                .DependsOn(this, Disposables.ChangingCamera);

            var account = _galreRo.ActiveAccounts.Value.First();
            ((Account) account).LastUsedCameraId = cameraData.ID;

            _accountManager.UpdateAccount(account);

            CameraSwitchCommand.Execute();
        }

        #endregion

        /// <summary>
        /// A light failure is only logged; success feedback comes from the OnLightToggled
        /// subscription.
        /// </summary>
        private async Task OnLightTriggered()
        {
            _logger.Log("Toggle LIGHT", category: LogCategory.Network);
            try
            {
                await _callControlService.ToggleLight();
            }
            catch (Exception e)
            {
                _logger.LogException(e, category: LogCategory.Network);
            }
        }

        private void UpdateDoorstationAndTime(TimeSpan timeSpan)
        {
            // The escaped colon gives minutes and seconds only: 75 seconds shows as "01:15", and
            // 3725 seconds shows as "02:05" because the hour part is not displayed.
            DoorstationAndTime.Value = _cameraName + " - " + timeSpan.ToString("mm\\:ss");
        }

        public ReactiveProperty<CallSignalState> SignalState { get; }

        private void StartTimer()
        {
            // StartWith(0) makes the label appear at once instead of after the first 500 ms. Ticks
            // every half second keep the seconds display current.
            Observable.StartWith(Observable.Interval(TimeSpan.FromMilliseconds(500)), 0L)
                .Subscribe(ticks =>
                    {
                        UpdateDoorstationAndTime(DateTime.Now - _pageLoadedTimestamp!.Value);
                    })
                .DependsOn(ViewModelLifeTime);

            // The timer emits once and then completes. Its completion handler shows the
            // maximum-time toast and leaves the page, unless the view model lifetime has disposed
            // the subscription first.
            Observable.Timer(_variables.MaxWatchDoorOpenTime, Schedulers.TaskPool)
                .Subscribe(
                    _ => { },
                    () =>
                    {
                        _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(
                            Translate("ToastTextMaximumDoorSpyTimeReached"),
                            TimeSpan.FromSeconds(2)));
                        GoBackCommand.Execute();
                    })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Shows a short toast and an alert with the same busy text, and the alert's OK button
        /// navigates back. Exceptions thrown while showing either dialog are logged and swallowed,
        /// so the error handler that called this method does not fail.
        /// </summary>
        private void ShowWatchDoorBusyErrorDialog()
        {
            try
            {
                _userDialogs.Toast(
                    ToastConfigUtils.CreateInfoConfig(Translate("WatchDoorConnectionErrorBusyDescription"),
                        TimeSpan.FromSeconds(1)));
                _userDialogs.Alert(new AlertConfig
                {
                    Title = Translate("WatchDoorConnectionErrorTitle"),
                    Message = Translate("WatchDoorConnectionErrorBusyDescription"),
                    OkText = Translate("OK"),
                    OnAction = () => { GoBackCommand.Execute(); }
                }).DependsOn(ViewModelLifeTime);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        /// <summary>
        /// The view model takes no navigation parameter, so Unit is accepted and ignored.
        /// </summary>
        public void Prepare(Unit _)
        {
        }
    }
}
