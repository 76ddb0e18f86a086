/*
 * Holds the home tab's state: door-call history and news merged into one sorted and optionally
 * filtered event list, plus connection, door-opening and door-watch state kept in step with the
 * SIP service and the door-call account. The constructor only builds reactive properties and
 * commands. Initialize then wires them to services. Timers, app-state changes, push notifications
 * and SIP status changes lead to RefreshCallList or a news fetch, and these replace Calls or News
 * and then raise Events. ShowEventCommand opens a detail page. On devices that aren't phones,
 * selecting an event also shows its detail beside the list, with a Delete action in landscape.
 * Subscriptions are handed to ViewModelLifeTime, to ViewModelVisibility, or to this view model
 * under a Disposables key, so that a newer refresh or delete can take over from the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IPClient.Interfaces;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.News;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Items;
using LanteVio.Protocols.SIP;
using static LanteVio.Protocols.SIP.SIPClient;
using static quadaRa.Core.Services.Api.AccountStatus;
using static quadaRa.Core.Models.Logger.LogCategory;
using static quadaRa.Core.Models.Logger.LogLevel;

namespace quadaRa.Core.ViewModels
{
    public class HomeViewModel : BaseNavigationViewModel, ITabViewModel
    {
        /// <summary>
        /// Settings key for the cached door-watch availability. LoadCanWatchDoor reads it, and
        /// ShowWatchDoorWhenButtonIsPressed writes it whenever CanWatchDoor changes after its first
        /// value.
        /// </summary>
        public const string DoorSpyAvailableKey = "doorspy_available";
        /// <summary>
        /// Icons for the toasts that report whether the door opened.
        /// </summary>
        private const string DoorOpenFailedIcon = "ic_lock_closed.png";
        private const string DoorOpenSuccessIcon = "ic_lock_open.png";

        private readonly IVariables _variables;
        private readonly ILogger _logger;
        private readonly ISipService _sipService;
        private readonly IUserDialogs _userDialogs;
        private readonly ISettingsService _settingsService;
        private readonly ICallControlService _callControlService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IOrientationDetectionService _orientationDetectionService;
        private readonly INewsService _newsService;
        private readonly IBasePushNotificationService _basePushNotificationService;
        private readonly IBadgeService _badgeService;
        private readonly IVibrationService _vibrationService;
        private readonly IDoorCallApiService _doorCallApiService;
        private readonly IGalreRo _galreRo;
        private readonly IPermissionService _permissionService;

        /// <summary>
        /// Set by the first ViewCreated, so base.ViewCreated runs once per instance.
        /// </summary>
        private bool _firstInitializationDone;

        private readonly IApplicationStateService _applicationStateService;

        /// <summary>
        /// Reads and writes the ringtone flag in the current audio settings. Every set saves all
        /// settings and notifies, even when the value is unchanged.
        /// </summary>
        public bool DoRing
        {
            get => AudioSettings.DoRing;
            set
            {
                AudioSettings.DoRing = value;
                _settingsService.Save();
                RaisePropertyChanged(() => DoRing);
            }
        }

        public ReactiveProperty<bool> IsLoading { get; }
        public ReactiveProperty<bool> IsConnected { get; }
        public ReactiveProperty<bool> CanWatchDoor { get; }

        public ReactiveCommand<bool> ToggleRingtoneCommand { get; }
        public ReactiveCommand WatchDoorCommand { get; }
        public ReactiveCommand RequestTestCallCommand { get; }
        public ReactiveCommand ScrollToTopCommand { get; } = new ReactiveCommand();

        public ReactiveCommand ToConnectionsCommand { get; }

        public List<NewsItem> News { get; private set; } = new List<NewsItem>();

        /// <summary>
        /// Built anew on each read, so every binding refresh re-sorts News and Calls together.
        /// Items the user can't delete sort ahead of deletable ones. Within each group the newest
        /// comes first: if e1 is 90 s newer than e2, the comparer returns -90 and e1 goes first.
        /// The int cast truncates, so items less than a second apart compare as equal, and
        /// List.Sort leaves their order unfixed.
        /// </summary>
        public List<IEvent> Events
        {
            get
            {
                var list = new List<IEvent>();
                foreach (NewsItem item in News) list.Add(item);
                foreach (EscapedCallItem item in Calls) list.Add(item);
                list.Sort((e1, e2) =>
                    {
                        if (!e1.DeletableByUser && e2.DeletableByUser) return -1;
                        if (e1.DeletableByUser && !e2.DeletableByUser) return 1;
                        return -(int)(e1.Date - e2.Date).TotalSeconds;
                    }
                );
                // The Where step runs only when Filter is exactly Unseen. It keeps unseen events
                // plus the selected event, so an item being shown doesn't vanish as soon as it is
                // viewed. Any other mask, including the default Unseen|Viewed, returns the full
                // sorted list.
                return list.OperatorIf(Filter.Value == FilterMask.Unseen, l => l
                    .Where(x => x.IsUnseen || x.Equals(SelectedEvent.Value)).ToList()
                );
            }
        }

        public ReactiveAsyncCommand<IEvent> ShowEventCommand { get; }
        public ReactiveProperty<string> BadgeText { get; }
        public ReactiveProperty<bool> IsTabSelected { get; set; }
        public ReactiveCommand<IEvent> SelectEventCommand { get; }

        public ReactiveProperty<IDetailViewModel> Detail { get; }
        public ReactiveProperty<CallDetailViewModel> CallDetail { get; }
        public ReactiveProperty<IEvent> SelectedEvent { get; }

        /// <summary>
        /// Both read through CurrentSettings on every access, so they follow whichever settings
        /// object is current rather than one captured at construction.
        /// </summary>
        private AudioSettings AudioSettings => _settingsService.CurrentSettings.CurrentAudioSettings;
        private GeneralSettings GeneralSettings => _settingsService.CurrentSettings.CurrentGeneralSettings;

        public HomeViewModel(

            ILogger logger,
            IVariables variables,
            ISipService sipService,
            IUserDialogs userDialogs,
            ISettingsService settingsService,
            IDeviceInfoService deviceInfoService,
            IOrientationDetectionService orientationDetectionService,
            IApplicationStateService applicationStateService,
            INewsService newsService,
            IMvxLogProvider logProvider,
            IVibrationService vibrationService,
            ICallControlService callControlService,
            IMvxNavigationService navigationService,
            IBasePushNotificationService basePushNotificationService,
            IBadgeService badgeService,
            IDoorCallApiService doorCallApiService,
            IGalreRo galreRo,
            IPermissionService permissionService
        ) : base(logProvider, navigationService)
        {
            _applicationStateService = applicationStateService;
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _sipService = sipService;
            _logger = logger;
            _variables = variables;
            _deviceInfoService = deviceInfoService;
            _vibrationService = vibrationService;
            _orientationDetectionService = orientationDetectionService;
            _newsService = newsService;
            _basePushNotificationService = basePushNotificationService;
            _badgeService = badgeService;
            _doorCallApiService = doorCallApiService;
            _galreRo = galreRo;
            _permissionService = permissionService;
            _callControlService = callControlService;

            // Failures here are logged and not rethrown, so properties after the failing step stay
            // unassigned.
            try
            {
                IsLoading = new ReactiveProperty<bool>(this, nameof(IsLoading), true);
                IsConnected = new ReactiveProperty<bool>(this, nameof(IsConnected), false);
                CanWatchDoor = new ReactiveProperty<bool>(this, nameof(CanWatchDoor));

                // Starts with both flags, which shows every event and sets the "viewed" title.
                Filter = new ReactiveProperty<FilterMask>(this, nameof(Filter),
                    FilterMask.Unseen | FilterMask.Viewed);

                IsHardRefreshing = new ReactiveProperty<bool>(this, nameof(IsHardRefreshing));
                // This action only turns on the spinner. The reload itself comes from
                // InitEventListRefreshLogic and PeriodicallyCheckConnection, which both subscribe
                // to RefreshCommand.
                RefreshCommand = new ReactiveCommand(() => { IsHardRefreshing.Value = true; });

                SoftRefreshCommand = new ReactiveCommand();

                CallsEmpty = new ReactiveProperty<bool>(this, nameof(CallsEmpty), true);
                // These commands do nothing themselves. Initialize subscribes their navigation
                // behaviour.
                WatchDoorCommand = new ReactiveCommand(() => { });
                RequestTestCallCommand = new ReactiveCommand(() => { });

                ShowEventCommand = new ReactiveAsyncCommand<IEvent>(ShowEvent);
                ToConnectionsCommand = new ReactiveCommand(() => { });

                // Persists through the DoRing setter, then shows a toast whose lifetime is tied to
                // ViewModelVisibility.
                ToggleRingtoneCommand = new ReactiveCommand<bool>(toggled =>
                {
                    DoRing = toggled;
                    _userDialogs
                        .Toast(ToastConfigUtils.CreateInfoConfig(Translate(toggled
                            ? "RingtoneActive"
                            : "RingtoneInactive")))
                        .DependsOn(ViewModelVisibility);
                });

                BadgeText = new ReactiveProperty<string>(this, nameof(BadgeText), "");
                IsTabSelected = new ReactiveProperty<bool>(this, nameof(IsTabSelected));
                CanOpenDoor = new ReactiveProperty<bool>(this, nameof(CanOpenDoor), true);

                Detail = new ReactiveProperty<IDetailViewModel>(this, nameof(Detail));
                CallDetail = new ReactiveProperty<CallDetailViewModel>(this, nameof(CallDetail));
                // The lambda reads SelectedEvent only when executed, so assigning it on the next
                // line is early enough.
                SelectEventCommand = new ReactiveCommand<IEvent>(x => SelectedEvent.Value = x);
                SelectedEvent = new ReactiveProperty<IEvent>(this, nameof(SelectedEvent));

                // Must follow the SelectedEvent, Detail and CallDetail assignments, because it
                // subscribes to SelectedEvent and writes the others.
                ConstructMasterDetail();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        /// <summary>
        /// LoadCanWatchDoor is awaited first so the cached door-watch flag is in place before the
        /// other subscriptions start. Any exception is logged and rethrown to the caller.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                await LoadCanWatchDoor();
                LogSipAccount();
                ShowInitialLoadingIndicatorUntilSipIsRegistered();
                ShowOrHideErrorStateOnSipStateChanges();
                ShowOrHideUnlockButton();
                ShowWatchDoorWhenButtonIsPressed();
                NavigateToTestCallPageWhenButtonIsPressed();
                NavigateToConnectionsPageWhenButtonIsPressed();
                ChangeTitleWhenFilterChanges();
                PeriodicallyRefreshNews();
                InitEventListRefreshLogic();
                UpdateBadgeCount();
                PeriodicallyCheckConnection();

                // Fires for every door opening reported by call control, whatever started it. It
                // is the only place the success vibration and toast come from.
                _callControlService.OnOpenDoor()
                    .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                    .Subscribe(
                        _ =>
                        {
                            _vibrationService.Vibrate(VibrationType.Success);
                            ShowToast(DoorOpenSuccessIcon, Translate("DoorOpened"));
                        }
                    )
                    .DependsOn(ViewModelLifeTime);

                // Each true value calls OpenDoor. Errors from that call are caught inside
                // SelectMany and turned into an empty sequence, so one failed attempt shows a
                // toast but keeps the command subscribed for later presses. Success only logs,
                // because the toast comes from OnOpenDoor.
                OpenDoorCommand
                    .WhereIsTrue()
                    .SelectMany(_ => _callControlService.OpenDoor()
                        .Catch<Unit, Exception>(err =>
                        {
                            _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                                TimeSpan.FromSeconds(1)));
                            _logger.LogException(err, category: Network);
                            return Observable.Empty<Unit>();
                        }))
                    .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                    .Subscribe(
                        _ => { _logger.Log("door opened", LogLevel.Info, category: Network); },
                        err =>
                        {
                            _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                                TimeSpan.FromSeconds(1)));
                            _logger.LogException(err, category: Network);
                        }
                    )
                    .DependsOn(ViewModelLifeTime);

                // A false value makes no API call. It only gives the alert vibration and the
                // failure toast.
                OpenDoorCommand
                    .WhereIsFalse()
                    .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                    .Subscribe(
                        _ =>
                        {
                            _vibrationService.Vibrate(VibrationType.Alert);
                            ShowToast(DoorOpenFailedIcon, Translate("DoorOpenFailed"));
                        },
                        err =>
                        {
                            _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                                TimeSpan.FromSeconds(1)));
                            _logger.LogException(err, category: Network);
                        }
                    )
                    .DependsOn(ViewModelLifeTime);

                ShowPermissionWarnings();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// The seed (scroll, hard) is true/true at start, and a hard or soft refresh sends a new
        /// seed. Each seed becomes a timer that emits the seed at once and then soft ticks every
        /// CallListRefreshInterval. Switch drops the older timer, so a manual refresh restarts the
        /// period: with a 30 s interval and RefreshCommand at 10 s, the next tick comes at 40 s.
        /// Each call of this method adds another pipeline.
        /// </summary>
        public void InitEventListRefreshLogic()
        {
            try
            {
                Observable.Merge(
                        RefreshCommand.Select(_ => (scroll: false, hard: true)),
                        SoftRefreshCommand.Select(_ => (scroll: false, hard: false))
                    )
                    .StartWith((scroll: true, hard: true))
                    .Select(x => Observable.Interval(_variables.CallListRefreshInterval,
                            Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                        .Select(__ => (scroll: false, hard: false)).StartWith((x.scroll, x.hard)))
                    .Switch()
                    .CombineLatest(
                        _applicationStateService.OnApplicationStateChanged
                            .Where(x => x == ApplicationState.Active),
                        (sr, state) => (sr.scroll, sr.hard, state)
                    )
                    .Schedule(CreateOn.TaskPool)
                    .Schedule(NextOn.TaskPool)
                    .Subscribe(hardAndScrollUp => { RefreshCallList(hardAndScrollUp.scroll, hardAndScrollUp.hard); })
                    .DependsOn(ViewModelLifeTime);
            }
            catch (Exception e)
            {
                _logger.LogException(e, category: Network);
            }
        }

        /// <summary>
        /// Disposing the Refresh key first releases the previous fetch, so only the latest request
        /// writes Calls. The spinner is shown for hard refreshes and whenever the list is still
        /// empty.
        /// </summary>
        private void RefreshCallList(bool scrollUpAfterRefresh = false, bool hardRefresh = false,
            bool selectNextEventIfSelectedEventDisappeared = false)
        {
            try
            {
                Dispose(Disposables.Refresh);
                _doorCallApiService.GetDoorCalls(GeneralSettings.DoorCallFetchCount)
                    .Prepare(() => { IsHardRefreshing.Value = hardRefresh || CallsEmpty; })
                    .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                    .SelectMany(rawCalls =>
                    {
                        // Fired for each batch GetDoorCalls emits. SelectMany flattens the
                        // returned list into single items, and Aggregate gathers them back into
                        // one list that is emitted only when the fetch completes.
                        _logger.Log($"Refreshing Calls list filter={Filter} ");

                        var calls = rawCalls.Select(x => new EscapedCallItem(x)).ToList();
                        
                        // Loads thumbnails one at a time through Concat, skipping items already
                        // loading or with a recorded preview failure, and ignoring load errors.
                        // The Thumbnails key lets the next refresh's loads take over.
                        calls
                            .Where(x => !x.IsLoadingImage && x.FailedToLoadPreview == null)
                            .ToObservable()
                            .Schedule(NextOn.TaskPool)
                            .Select(call => call.LoadImage().IgnoreError().Select(bytes => call))
                            .Concat()
                            .Subscribe()
                            .DependsOn(this, Disposables.Thumbnails);
                        // Counts unseen calls in this batch only. UpdateBadgeCount writes the same
                        // property, so whichever writes last wins.
                        BadgeText.Value = calls.Count(c => c.IsUnseen).ToString();

                        return calls;
                    })
                    .Aggregate(new List<EscapedCallItem>(), (list, item) =>
                    {
                        list.Add(item);
                        return list;
                    })
                    .Subscribe(calls =>
                        {
                            // Calls is replaced before the selection is fixed, because
                            // DeselectEventIfNotInList and UpdateSelectedEvent read Events, which
                            // is built from Calls.
                            Calls = calls;
                            CallsEmpty.Value = !Calls.Any();
                            DeselectEventIfNotInList(selectNextEventIfSelectedEventDisappeared);
                            UpdateSelectedEvent();

                            if (scrollUpAfterRefresh) ScrollToTopCommand.Execute();
                            RaisePropertyChanged(() => Events);
                        },
                        e =>
                        {
                            // Both the error and the completion path clear the spinner, so it
                            // doesn't stay on after a failed fetch.
                            _logger.LogException(e, category: Network);
                            if (IsHardRefreshing.Value) IsHardRefreshing.Value = false;
                        },
                        () => IsHardRefreshing.Value = false
                    )
                    .DependsOn(this, Disposables.Refresh);
            }
            catch (Exception e)
            {
                _logger.LogException(e, category: Network);
                throw;
            }
        }

        public List<EscapedCallItem> Calls { get; private set; } = new List<EscapedCallItem>();
        public ReactiveProperty<FilterMask> Filter { get; }
        public ReactiveProperty<bool> IsHardRefreshing { get; }
        public ReactiveProperty<bool> CallsEmpty { get; private set; }

        /// <summary>
        /// Each read of this property makes a new command. It sets the filter only when it differs,
        /// which avoids a redundant notification.
        /// </summary>
        public MvxCommand FilterUnseenCommand =>
            new MvxCommand(() =>
            {
                if (Filter.Value != FilterMask.Unseen) Filter.SetAndNotify(FilterMask.Unseen);
            });

        public MvxCommand RemoveFilterCommand =>
            new MvxCommand(() =>
            {
                if (Filter.Value != (FilterMask.Unseen | FilterMask.Viewed))
                    Filter.SetAndNotify(FilterMask.Unseen | FilterMask.Viewed);
            });

        public ReactiveCommand RefreshCommand { get; }
        public ReactiveCommand SoftRefreshCommand { get; }

        public ReactiveCommand<bool> OpenDoorCommand { get; } = new ReactiveCommand<bool>();

        public ReactiveProperty<bool> CanOpenDoor { get; }

        /// <summary>
        /// Keys for subscriptions registered with DependsOn(this, key). Dispose(key) releases the
        /// one stored under that key, as RefreshCallList does before each fetch.
        /// </summary>
        private enum Disposables
        {
            Refresh,
            Thumbnails,
            DeleteCall,
            DeleteAction,
            Ringing
        }

        /// <summary>
        /// Text that doesn't parse as a boolean, such as "yes", yields true. Only a stored false
        /// value, in any letter case, hides door watching.
        /// </summary>
        private async Task LoadCanWatchDoor()
        {
            CanWatchDoor.Value = await _settingsService.Get(DoorSpyAvailableKey, s =>
                !bool.TryParse(s, out var result) || result);
        }

        /// <summary>
        /// Each time ActiveAccounts emits, the door-call account is looked up and logged as
        /// user@domain.
        /// </summary>
        private void LogSipAccount() => _galreRo.ActiveAccounts
            .SelectMany(_ => _galreRo.GetDoorCallAccount())
            .Subscribe(
                sipAccount =>
                {
                    _logger.Log($"using {sipAccount.Username}@{sipAccount.Domain} for Door Calls");
                },
                err => { _logger.LogException(err); }
            )
            .DependsOn(this);

        /// <summary>
        /// Three triggers fetch news: once at start and then every MessagesPollInterval, each
        /// return to Active, and each push notification. Skip(1) drops the first Active state after
        /// DistinctUntilChanged, since the start-up fetch already covers it.
        /// </summary>
        private void PeriodicallyRefreshNews()
        {
            Observable.Interval(_variables.MessagesPollInterval,
                    Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .StartWith(0)
                .AsUnit()
                .Merge(
                    _applicationStateService.OnApplicationStateChanged
                        .DistinctUntilChanged()
                        .Where(state => state == ApplicationState.Active)
                        .Skip(1)
                        .AsUnit()
                )
                .Merge(_basePushNotificationService.OnNotificationReceived.AsUnit())
                .SelectMany(_ => _newsService.GetNews())
                .Retry(null, TimeSpan.FromSeconds(10), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .Schedule(NextOn.UI)
                .Subscribe(
                    messages =>
                    {
                        // Replaces News with new item objects, so local state set on the old
                        // NewsItem instances, such as Read, is not carried over.
                        News = messages.Select(x => new NewsItem(x)).ToList();
                        RaisePropertyChanged(() => Events);
                    },
                    e => { _logger.LogException(e); }
                )
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// The test-call page returns an IDisposable. When it isn't null, it is handed to
        /// ViewModelVisibility.
        /// </summary>
        private void NavigateToTestCallPageWhenButtonIsPressed()
        {
            RequestTestCallCommand
                .SelectMany(x => Observable.FromAsync(() => Navigate<RequestCallViewModel, Unit, IDisposable>(Unit.Default)))
                .Subscribe(
                    ownership =>
                    {
                        ownership?.DependsOn(ViewModelVisibility);
                    }
                )
                .DependsOn(ViewModelLifeTime);
        }

        private void NavigateToConnectionsPageWhenButtonIsPressed()
        {
            ToConnectionsCommand
                .SelectMany(x => Observable.FromAsync(() => Navigate<Config.ConnectionOverviewViewModel>()))
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Only the exact Unseen mask gets the unseen title, and any other mask gets the viewed
        /// one. Events is raised because the filter changes its contents.
        /// </summary>
        private void ChangeTitleWhenFilterChanges()
        {
            Filter.DistinctUntilChanged().Subscribe(filter =>
                {
                    if (filter == FilterMask.Unseen)
                        Title = Translate("FilterTitleUnseen");
                    else
                        Title = Translate("FilterTitleViewed");
                    RaisePropertyChanged(() => Events);
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// IsLoading starts true. If no Registered status arrives within SipRetryTimeout, Timeout
        /// errors and this handler clears the indicator. When Registered does arrive,
        /// ShowOrHideErrorStateOnSipStateChanges clears it instead.
        /// </summary>
        private void ShowInitialLoadingIndicatorUntilSipIsRegistered()
        {
            _sipService.OnStatusChanged.Where(x => x == Status.Registered)
                .Timeout(_variables.SipRetryTimeout, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .Take(1)
                .Subscribe(
                    status => { },
                    error =>
                    {
                        IsLoading.Value = false;
                    },
                    () => { }
                )
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Throttle passes a status only after it has held for one second, so a burst of changes
        /// collapses to its last value. Statuses are applied only while the app is Active. A later
        /// Active state re-applies the latest status, so Registered refreshes the list again and
        /// ConnectionError repeats the alert.
        /// </summary>
        private void ShowOrHideErrorStateOnSipStateChanges()
        {
            _sipService.OnStatusChanged
                .Throttle(TimeSpan.FromSeconds(1), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .CombineLatest(_applicationStateService.OnApplicationStateChanged,
                    (sipStatus, appState) => (sipStatus, appState))
                .Where(data => data.appState == ApplicationState.Active)
                .Select(data => data.sipStatus)
                .Subscribe(x =>
                {
                    switch (x)
                    {
                        case Status.Registered:
                            // IsConnected is set before ShowOrHideUnlockButton, which reads it.
                            IsConnected.Value = true;
                            ShowOrHideUnlockButton();
                            IsLoading.Value = false;
                            RefreshCallList(true, true);
                            break;
                        case Status.ConnectionError:
                            // The alert is not awaited, so the flags below are updated while it is
                            // still shown.
                            _userDialogs.AlertAsync(Translate("ConnectionFailUsedByOtherDescription"),
                                Translate("ConnectionFail"), Translate("OK"));
                            IsConnected.Value = false;
                            IsLoading.Value = false;
                            break;

                        default:
                            IsConnected.Value = false;
                            break;
                    }
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// The door button needs both the DoorOpening feature and a live connection. Each call adds
        /// one more subscription tied to ViewModelLifeTime, and the method is called on every
        /// registration and every connection check.
        /// </summary>
        private void ShowOrHideUnlockButton()
        {
            _galreRo.GetDoorCallAccount().Subscribe(account =>
                {
                    CanOpenDoor.Value = account.Features.Any(x => x == Feature.DoorOpening) && IsConnected.Value;
                },
                err =>
                {
                    _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("ToastTextConnectionError"),
                        TimeSpan.FromSeconds(1)));
                    _logger.LogException(err);
                }).DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Checks every ConnectionCheckInterval and on each RefreshCommand, with no check at start.
        /// An Online status counts as connected and any other status as disconnected. The unlock
        /// button is then recomputed.
        /// </summary>
        private void PeriodicallyCheckConnection()
        {
            var accountCheck = new SerialDisposable();
            accountCheck.DependsOn(ViewModelLifeTime);
            Observable.Interval(_variables.ConnectionCheckInterval,
                    Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .AsUnit()
                .Merge(RefreshCommand.AsUnit())
                .Do(a =>
                {
                    // Every tick starts a new inner subscription that replaces the one from the
                    // previous tick. The CheckAccountStatus subscription is not kept at all.
                    accountCheck.Disposable = _galreRo.ActiveAccounts.SelectMany(_ => _galreRo.GetDoorCallAccount())
                        .Subscribe(doorCallAccount =>
                        {
                            _galreRo.CheckAccountStatus(doorCallAccount)
                                .Subscribe(status =>
                                    {
                                        IsConnected.Value = status == Online;
                                        ShowOrHideUnlockButton();
                                    },
                                    err => { _logger.LogException(err); }
                                );
                        }, err => { _logger.LogException(err); });
                })
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        private void ShowWatchDoorWhenButtonIsPressed()
        {
            WatchDoorCommand.LogOnNext(">showing watch door<")
                .SelectMany(x => Observable.FromAsync(() => Navigate<WatchDoorViewModel, Unit, IDisposable>(Unit.Default)))
                .Subscribe(
                    disposable =>
                    {
                        disposable?.DependsOn(ViewModelVisibility);
                    },
                    err => { _logger.LogException(err); }
                )
                .DependsOn(ViewModelLifeTime);

            // Skips the first value CanWatchDoor delivers. Later values are stored as "True" or
            // "False" text, which LoadCanWatchDoor parses back.
            CanWatchDoor.Skip(1)
                .Subscribe(x => { _settingsService.Put(DoorSpyAvailableKey, x, b => b.ToString()); })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Mirrors the badge service's unseen count into BadgeText.
        /// </summary>
        private void UpdateBadgeCount()
        {
            _badgeService.UnseenCallsBadgeCount.Subscribe(
                count => { BadgeText.Value = count.ToString(); }
            ).DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Asks for permissions two seconds after start, on the task pool. A denied
        /// ReceiveBootCompleted or Microphone permission opens its own alert, and other denied
        /// types are ignored. The alerts are not awaited, so two can be open at once.
        /// </summary>
        private void ShowPermissionWarnings()
        {
            Observable.Timer(TimeSpan.FromSeconds(2))
                .SelectMany(_ => Observable.FromAsync(()=>_permissionService.RequestSipPermissions(), Schedulers.TaskPool))
                .Subscribe(result =>
                {
                    foreach ((PermissionType type, bool granted) in result)
                    {
                        if (granted) continue;
                        switch (type)
                        {
                            case PermissionType.ReceiveBootCompleted:
                                _userDialogs.AlertAsync(Translate("PermissionErrorMessage"), Translate("Error"));
                                break;
                            case PermissionType.Microphone:
                                _userDialogs.AlertAsync(Translate("MicrophoneDeniedText"),
                                    Translate("MicrophoneDeniedTitle"));
                                break;
                        }
                    }
                }, err => { _logger.LogException(err); })
                .DependsOn(this, "request sip permissions");
        }

        public override void ViewCreated()
        {
            if (_firstInitializationDone)
                return;
            base.ViewCreated();
            _firstInitializationDone = true;
        }

        /// <summary>
        /// Every appearance reloads the list without scrolling or hard refresh. It also re-reads
        /// the DoorSpy feature into CanWatchDoor, which then persists through the settings
        /// subscription.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            RefreshCallList();
            _galreRo.GetDoorCallAccount().Subscribe(account =>
            {
                CanWatchDoor.Value = account.Features.Contains(Feature.DoorSpy);
            }, err => { _logger.LogException(err); }).DependsOn(ViewModelVisibility);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Re-raises every property so bindings pick up changes made while the view was hidden.
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Event types other than calls and news are ignored.
        /// </summary>
        private async Task ShowEvent(IEvent evt)
        {
            switch (evt)
            {
                case EscapedCallItem call:
                    await ShowEscapedCall(call);
                    break;
                case NewsItem news:
                    await ShowNews(news);
                    break;
            }
        }

        private async Task ShowEscapedCall(EscapedCallItem call)
        {
            // The returned EventAction is not used. The soft refresh reloads calls to reflect what
            // happened on the detail page.
            await Navigate<CallDetailViewModel, IEscapedCall, EventAction>(call.Item);
            SoftRefreshCommand.Execute();
        }

        private async Task ShowNews(NewsItem news)
        {
            EventAction action = await Navigate<NewsDetailViewModel, INews, EventAction>(news.Item);
            // Only Open and Deleted change local state. Other actions leave the item as it was.
            if (action == EventAction.Open) news.State = NewsStatus.Read;
            else if (action == EventAction.Deleted) News.Remove(news);

            await RaisePropertyChanged(() => Events);
        }

        /// <summary>
        /// Phones skip this completely, so SelectedEvent never drives a side detail there. A null
        /// selection clears the detail and hides the action. Any other selection shows the matching
        /// detail and then updates the IsSelected flags.
        /// </summary>
        private void ConstructMasterDetail()
        {
            if (_deviceInfoService.IsPhone) return;

            SelectedEvent
                .Schedule(NextOn.TaskPool)
                .Do(x =>
                {
                    if (x == null)
                    {
                        Detail.Value = null;
                        HasAction.Value = false;
                    }
                })
                .WhereNotNull()
                .Subscribe(evt =>
                {
                    switch (evt)
                    {
                        case EscapedCallItem call:
                            ShowCallOnTheSide(call);
                            break;
                        case NewsItem news:
                            ShowNewsOnTheSide(news);
                            break;
                    }

                    UpdateSelectedEvent();
                })
                .DependsOn(ViewModelLifeTime);

            // Portrait clears the selection, which clears Detail through the subscription above.
            // The Delete action shows only in landscape with something selected.
            _orientationDetectionService.OnOrientationChange()
                .Schedule(NextOn.TaskPool)
                .Subscribe(orientation =>
                {
                    if (orientation.HasPortrait()) SelectedEvent.Value = null;

                    HasAction.Value = orientation.HasLandscape() && SelectedEvent.Value != null;
                    ActionText.Value = Translate("Delete");
                    // Each orientation change replaces the subscription to ActionCommand, so an
                    // Action runs DeleteSelectedEvent once.
                    ActionCommand
                        .Subscribe(_ => DeleteSelectedEvent())
                        .DependsOn(this, Disposables.DeleteAction);
                    RaisePropertyChanged(() => ActionCommand);
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// A fresh CallDetailViewModel is loaded for each selection. Detail and CallDetail both
        /// point to it. Marking the call Viewed is a local change that the next refresh replaces.
        /// </summary>
        private void ShowCallOnTheSide(EscapedCallItem call)
        {
            var callDetailViewModel = (CallDetailViewModel)Mvx.IoCProvider
                .Resolve<IMvxViewModelLocator>().Load(typeof(CallDetailViewModel), null, null);
            callDetailViewModel.Show(call);

            Detail.Value = callDetailViewModel;
            CallDetail.Value = callDetailViewModel;
            HasAction.Value = _orientationDetectionService.CurrentOrientation.HasLandscape();
            call.State = EscapedCallState.Viewed;
        }

        private void ShowNewsOnTheSide(NewsItem news)
        {
            var newsViewModel =
                (NewsDetailViewModel)Mvx.IoCProvider.Resolve<IMvxViewModelLocator>().Load(typeof(NewsDetailViewModel), null, null);
            newsViewModel.Show(news);

            Detail.Value = newsViewModel;
            // News the user can't delete never gets the Delete action.
            HasAction.Value = _orientationDetectionService.CurrentOrientation.HasLandscape() && news.DeletableByUser;
            news.State = NewsStatus.Read;
        }

        /// <summary>
        /// Deleting a call is asynchronous. The call leaves Calls only when the API responds,
        /// followed by a refresh that moves the selection on if the call is gone. The trailing
        /// DeselectEventIfNotInList runs at once, so for a call it still finds the item and keeps
        /// the selection. News is removed only when MarkAsDeleted returns true.
        /// </summary>
        private void DeleteSelectedEvent()
        {
            if (SelectedEvent.Value == null) return;
            switch (SelectedEvent.Value)
            {
                case EscapedCallItem call:
                    _doorCallApiService.DeleteDoorCall(call.ID)
                        .Schedule(CreateOn.NewThread, NextOn.TaskPool)
                        .Subscribe(a =>
                        {
                            Calls.Remove(call);
                            RaisePropertyChanged(() => Calls);
                            RefreshCallList(selectNextEventIfSelectedEventDisappeared: true);
                        }, err => { _logger.LogException(err); })
                        .DependsOn(this, Disposables.DeleteCall);
                    break;
                case NewsItem news:
                    if (_newsService.MarkAsDeleted(news.Item))
                    {
                        News.Remove(news);
                        RaisePropertyChanged(() => Events);
                    }

                    break;
            }

            DeselectEventIfNotInList(true);
            UpdateSelectedEvent();
            RaisePropertyChanged(() => Events);
        }

        /// <summary>
        /// Events builds a new list but holds the same item objects, so the IsSelected flags set
        /// here persist on those items.
        /// </summary>
        private void UpdateSelectedEvent()
        {
            if (_deviceInfoService.IsPhone) return;
            if (SelectedEvent.Value == null) return;
            foreach (var events in Events)
            {
                events.IsSelected = events.Equals(SelectedEvent.Value);
            }

            RaisePropertyChanged(() => Events);
        }

        /// <summary>
        /// The selection is replaced only when the caller asks for it. The nearest later event is
        /// tried first and the list's first item is the fallback. An empty list gives null, which
        /// clears the detail.
        /// </summary>
        private void DeselectEventIfNotInList(bool selectNextEvent)
        {
            if (_deviceInfoService.IsPhone) return;

            if (SelectedEvent.Value != null && !Events.Contains(SelectedEvent.Value) && selectNextEvent)
            {
                SelectedEvent.Value = GetNearestEventAfter(SelectedEvent.Value, Events) ?? Events.FirstOrDefault();
            }
        }

        /// <summary>
        /// Keeps the event with the smallest positive time gap after source, and strict &lt; keeps
        /// the first of equal gaps. With source at time t and events at t-2 min, t+3 min and t+1
        /// min, the result is t+1 min. Since Events is sorted newest first, this is usually the
        /// item just above the old one. If nothing is later, the seed's source survives and null is
        /// returned.
        /// </summary>
        private IEvent GetNearestEventAfter(IEvent source, List<IEvent> events)
        {
            var res = events.Aggregate((TimeSpan.MaxValue, source), (n, next) =>
                next.Date > source.Date && next.Date - source.Date < n.Item1
                    ? (next.Date - source.Date, next)
                    : n
            ).Item2;
            return res == source ? null : res;
        }
    }
}
