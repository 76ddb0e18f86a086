/*
 * Backs the general settings screen by linking reactive properties and commands to the current
 * general and video settings. The subscriptions on DoorCallFetchCount and VideoScaling write each
 * new value straight into the settings objects, and GoBackCommand persists those edits through
 * OnClose. The demo-mode switch binds to RequestDemoModeActive, which reads IsDemoModeActive.
 * Setting it to a new value starts demo mode, with a confirmation first when bcm reports active
 * accounts, or it schedules QuitDemoMode on the UI scheduler. Each flow raises IsLoading while
 * slow work runs, and it raises a change on RequestDemoModeActive afterwards so the switch shows
 * the real state again.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using CoreApp = quadaRa.Core.CoreApp;
using quadaRa.Core.Common;
using quadaRa.Core.Messages;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.MQTT;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Utils;
using quadaRa.Http;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels.Config
{
    public class GeneralViewModel : BaseSettingsViewModel
    {
        private readonly ILogger _logger;
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogs;
        private readonly IDemoModeService _demoModeService;
        private readonly IMvxMessenger _messenger;
        private readonly IUriService _uriService;
        private readonly IFeedbackService _feedbackService;
        private readonly IMQTTClient _mqttClient;
        private readonly IPermissionService _permissionService;
        private readonly IAccountManager _accountManager;
        private readonly ICachingService _cachingService;

        /// <summary>
        /// Both accessors read through the settings service on every access, so the subscriptions
        /// write into whichever settings object is current at that moment rather than into one
        /// captured at construction.
        /// </summary>
        private GeneralSettings GeneralSettings => _settingsService.CurrentSettings.CurrentGeneralSettings;
        private VideoSettings VideoSettings => _settingsService.CurrentSettings.CurrentVideoSettings;

        public GeneralViewModel(ILogger logger,
                                IMvxNavigationService navigationService,
                                IMvxLogProvider logProvider,
                                ISettingsService settingsService,
                                IDemoModeService demoModeService,
                                IUserDialogs userDialogs,
                                IMvxMessenger messenger,
                                IUriService uriService,
                                IFeedbackService feedbackService,
                                IOpenAppSettings openAppSettings,
                                IPermissionService permissionService,
                                IConfigSettingAvailability configSettingAvailability,
                                IGalreRo galreRo,
                                IAccountManager accountManager,
                                ICachingService cachingService,
                                IDeveloperModeService developerModeService) :
            base(logProvider, navigationService, galreRo, configSettingAvailability)
        {
            _logger = logger;
            _settingsService = settingsService;
            _demoModeService = demoModeService;
            _userDialogs = userDialogs;
            _messenger = messenger;
            _uriService = uriService;
            _feedbackService = feedbackService;
            _permissionService = permissionService;

            _accountManager = accountManager;

            _cachingService = cachingService;

            // The property is seeded from the stored count cast to ushort, and the subscription
            // below writes every later value back into GeneralSettings without saving. The save
            // happens in OnClose.
            DoorCallFetchCount = new ReactiveProperty<ushort>(this, nameof(DoorCallFetchCount), (ushort)GeneralSettings.DoorCallFetchCount);

            DoorCallFetchCount
               .Subscribe(doorCallFetchCount => GeneralSettings.DoorCallFetchCount = doorCallFetchCount)
               .DependsOn(ViewModelLifeTime);

            // Quitting is offered only when the runtime platform is Android; on every other
            // platform this starts false.
            CanQuitApp = new ReactiveProperty<bool>(this, nameof(CanQuitApp), Device.RuntimePlatform == Device.Android);
            IsLoading = new ReactiveProperty<bool>(this, nameof(IsLoading));

            ChangeTrackingSettingsCommand = new MvxCommand(() => openAppSettings.Open());

            // The stored enum is wrapped in a VideoScale for binding, and the subscription below
            // unwraps Type back into VideoSettings.
            VideoScaling = new ReactiveProperty<VideoScale>(this, nameof(VideoScaling), new VideoScale { Type = settingsService.CurrentSettings.CurrentVideoSettings.VideoScaling });

            VideoScaling
               .Subscribe(x => VideoSettings.VideoScaling = x.Type)
               .DependsOn(ViewModelLifeTime);

            // Unlike the other properties, edits here are not written back automatically; they
            // reach the settings only through the SaveSmartHomeIP command.
            SmartHomeIP = new ReactiveProperty<string>(this, nameof(SmartHomeIP), GeneralSettings.SmartHomeIP);

            CanGoBack.Value = true;
            // Closing goes through OnClose, which saves any pending settings changes before the
            // navigation service closes this view model.
            GoBackCommand = new ReactiveAsyncCommand(OnClose);

            QuitAppCommand = new MvxCommand(OnQuitApp);
            ReloadDataCommand = new MvxCommand(OnReloadData);
            SaveSmartHomeIP = new MvxCommand(OnSaveSmartHomeIP);

            // This is a snapshot taken at construction, so a later change to developer mode is not
            // reflected while this screen lives.
            IsInDevMode = developerModeService.IsDevModeActive.Value;

            // The switch shows IsDemoModeActive, which BaseNavigationViewModel sets later on the task pool.
            IsDemoModeActive
               .Subscribe(_ => RaisePropertyChanged(() => RequestDemoModeActive))
               .DependsOn(ViewModelLifeTime);
        }


        public ReactiveProperty<ushort> DoorCallFetchCount { get; set; }

        public ReactiveProperty<bool> CanQuitApp
        {
            get;
            set;
        }

        public ReactiveProperty<bool> IsLoading
        {
            get;
            set;
        }

        public ReactiveProperty<string> SmartHomeIP { get; set; }

        public ReactiveProperty<VideoScale> VideoScaling { get; set; }

        public bool IsInDevMode { get; set; }

        public MvxCommand ChangeTrackingSettingsCommand
        {
            get;
            set;
        }

        public MvxCommand QuitAppCommand
        {
            get;
            set;
        }

        public MvxCommand ReloadDataCommand
        {
            get;
            set;
        }

        public MvxCommand SaveSmartHomeIP { get; set; }

        #region ConfigItem Visiblities

        public bool ShowDoorCallCount => IsConfigItemVisible(ConfigSetting.DoorCallCount);

        public bool ShowVideoScaling => IsConfigItemVisible(ConfigSetting.VideoScaling);

        public bool ShowConnectedDevices => IsConfigItemVisible(ConfigSetting.ConnectedDevices);

        #endregion

        #region DemoMode

        /// <summary>
        /// The getter casts IsDemoModeActive, so the switch always mirrors it. The setter returns
        /// early when the value already matches, so a binding echo caused by RaisePropertyChanged
        /// does not start a second flow. For example, when the switch is turned off while demo mode
        /// is active, false differs from true and the quit flow is scheduled, while the getter
        /// keeps returning true until that flow updates IsDemoModeActive.
        /// </summary>
        public bool RequestDemoModeActive
        {
            get => (bool)IsDemoModeActive;
            set
            {
                if (value == (bool)IsDemoModeActive)
                {
                    return;
                }

                if (value)
                {
                    StartDemoMode();
                }
                else
                {
                    // The quit flow runs on the UI scheduler because it shows dialogs and
                    // navigates; FireAndForget lets the setter return right away instead of
                    // blocking the binding.
                    Observable.Start(() => QuitDemoMode(), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().UiScheduler)
                              .FireAndForget();
                }
            }
        }

        /// <summary>
        /// When bcm's ActiveAccounts holds a value, the user must confirm first. On decline,
        /// raising the property change snaps the switch back to the unchanged IsDemoModeActive and
        /// loading is cleared. On accept, IsLoading stays true until the Finally in
        /// StartDemoModeFromService clears it.
        /// </summary>
        private void StartDemoMode()
        {
            if (bcm.ActiveAccounts.Value != null)
            {
                IsLoading.Value = true;
                _userDialogs.ConfirmAsync(Translate("DemoModeStartWarning"),
                                          Translate("Warning"),
                                          Translate("Yes"),
                                          Translate("No"))
                           .ContinueWith(userAccepted =>
                           {
                               if (userAccepted.Result)
                               {
                                   StartDemoModeFromService();
                               }
                               else
                               {
                                   RaisePropertyChanged(() => RequestDemoModeActive);
                                   IsLoading.Value = false;
                               }
                           });
            }
            else
            {
                StartDemoModeFromService();
            }
        }

        /// <summary>
        /// Writes the bound text into the settings and saves at once, without any check of the
        /// address format.
        /// </summary>
        private void OnSaveSmartHomeIP()
        {
            GeneralSettings.SmartHomeIP = SmartHomeIP.Value;
            _settingsService.Save();
        }

        /// <summary>
        /// The singleton is swapped only when the current registration is not already the demo
        /// type. A failed MQTT disconnect is logged but still lets the registration go ahead.
        /// </summary>
        private async Task RegisterDemoSmartHomeService()
        {
            if (Mvx.IoCProvider.Resolve<ISmartHomeService>().GetType() != typeof(DemoSmartSmartHomeService))
            {
                try
                {
                    await _mqttClient.Disconnect();
                }
                catch (Exception exception)
                {
                    _logger.LogException(exception);
                }
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISmartHomeService, DemoSmartSmartHomeService>();
            }
        }

        /// <summary>
        /// Mirrors the demo registration in reverse, replacing the registration only when it is not
        /// already SmartHomeService.
        /// </summary>
        private static void RegisterRealSmartHomeService()
        {
            if (Mvx.IoCProvider.Resolve<ISmartHomeService>().GetType() != typeof(SmartHomeService))
            {
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISmartHomeService, SmartHomeService>();
            }
        }

        /// <summary>
        /// The demo service reports a bool. When it is true, OperatorIf receives a follow-up that
        /// requests SIP permissions on the task pool and maps that result to true. Finally clears
        /// IsLoading after completion or error. A false result shows the login failure alert, and
        /// in both cases the property change lets the switch reread IsDemoModeActive.
        /// </summary>
        private void StartDemoModeFromService()
        {
            _demoModeService.StartDemoMode()
                           .OperatorIf(isActive => isActive,
                                       Observable.FromAsync(() => _permissionService.RequestSipPermissions(),
                                                            Schedulers.TaskPool)
                                                 .Select(a => true))
                           .Finally(() => IsLoading.Value = false)
                           .Subscribe(success =>
                           {
                               if (!success)
                               {
                                   _userDialogs.AlertAsync(Translate("LoginFailDescription"),
                                                           Translate("ConnectionFail"),
                                                           Translate("OK"));
                               }

                               RaisePropertyChanged(() => RequestDemoModeActive);
                           })
                           .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// The path is chosen by whether any account is not a demo account. If one exists, the quit
        /// is attempted with no warning. If it fails, the user may reset onboarding and go to the
        /// EULA with a cleared stack, and IsDemoModeActive becomes !confirmed, so cancelling keeps
        /// demo mode shown as active. If all accounts are demo accounts, or there are none, since
        /// Any is then false, a warning comes first. On confirm, quit errors are only logged, and
        /// onboarding is then always reset followed by EULA navigation.
        /// </summary>
        private async Task QuitDemoMode()
        {
            if (_accountManager.Accounts.Any(a => !a.IsDemoAccount))
            {
                IsLoading.Value = true;

                try
                {
                    await QuitDemoMode(!_settingsService.CurrentSettings.CurrentGeneralSettings.DidSeeDemoModeFeedbackDialog);
                }
                catch
                {
                    var confirmed = await _userDialogs.ConfirmAsync(Translate("DemoModeQuitError"),
                                                                    Translate("DemoMode"),
                                                                    Translate("Okay"),
                                                                    Translate("Cancel"));
                    if (confirmed)
                    {
                        _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = false;
                        _settingsService.Save();
                        await RaisePropertyChanged(() => RequestDemoModeActive);
                        await this.Navigate<EulaViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
                        {
                            {
                                "NavigationCommand",
                                "ClearStack"
                            }
                        }));
                        await Mvx.IoCProvider
                                 .Resolve<IMvxFormsPagePresenter>()
                                 .ChangePresentation(new CoreApp.ClearBackstackPresentationHint(null));
                    }

                    // Confirmed means the app has been sent back to the EULA, so demo mode is
                    // marked inactive; declining leaves it marked active because stopping failed.
                    IsDemoModeActive.Value = !confirmed;

                    await RaisePropertyChanged(() => RequestDemoModeActive);
                }
                finally
                {
                    IsLoading.Value = false;
                }
            }
            else
            {
                var confirmed = await _userDialogs.ConfirmAsync(Translate("DemoModeQuitWarning"),
                                                                Translate("Warning"),
                                                                Translate("Yes"),
                                                                Translate("No"));

                if (confirmed)
                {
                    IsLoading.Value = true;
                    try
                    {
                        await QuitDemoMode(!_settingsService.CurrentSettings.CurrentGeneralSettings.DidSeeDemoModeFeedbackDialog);
                    }
                    catch (Exception e)
                    {
                        _logger.LogException(e);
                    }
                    finally
                    {
                        IsLoading.Value = false;
                    }

                    // This runs even if the quit above threw, because the exception was caught and
                    // logged, so the user always lands on the EULA after confirming.
                    _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = false;
                    _settingsService.Save();

                    await this.Navigate<EulaViewModel>(new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
                    {
                        {
                            "NavigationCommand",
                            "ClearStack"
                        }
                    }));
                    await NavigationService.ChangePresentation(new CoreApp.ClearBackstackPresentationHint(null));
                }

                // Reached on both confirm and decline; after a decline it turns the switch back
                // on, since IsDemoModeActive was never changed.
                await RaisePropertyChanged(() => RequestDemoModeActive);
            }
        }

        /// <summary>
        /// The feedback prompt is shown only until DidSeeDemoModeFeedbackDialog is set. Either
        /// answer, opening the translated URL or sending demo feedback, sets and saves the flag. A
        /// UriFormatException from the translated URL is logged and leaves the flag unset, so the
        /// prompt returns next time. Other exceptions skip the steps below and reach the caller's
        /// catch.
        /// </summary>
        private async Task QuitDemoMode(bool showFeedbackDialog)
        {
            if (showFeedbackDialog)
            {
                var userAccepted = await _userDialogs.ConfirmAsync(Translate("DemoModeFeedbackQuestion"),
                                                                   Translate("DemoModeFeedbackTitle"),
                                                                   Translate("Yes"),
                                                                   Translate("No"));
                try
                {
                    if (userAccepted)
                    {
                        await _uriService.Open(new Uri(Translate("DemoModeFeedbackURL")));
                    }
                    else
                    {
                        await _feedbackService.SendDemoFeedback();
                    }

                    _settingsService.CurrentSettings.CurrentGeneralSettings.DidSeeDemoModeFeedbackDialog = true;
                    _settingsService.Save();
                }
                catch (UriFormatException e)
                {
                    Mvx.IoCProvider.Resolve<ILogger>().LogException(e);
                }
            }

            _demoModeService.StopDemoMode();
            // Demo mode is recomputed rather than set to false, so it stays true while bcm still
            // lists any active demo account.
            IsDemoModeActive.Value = bcm.ActiveAccounts.Value.Any(a => a.IsDemoAccount);

            await RaisePropertyChanged(() => RequestDemoModeActive);
        }

        #endregion

        /// <summary>
        /// The cache is vacuumed with true, the action is logged, and a three-second info toast
        /// confirms it; nothing here refetches data directly.
        /// </summary>
        private void OnReloadData()
        {
            _cachingService.Vacuum(true);
            _logger.Log("Invalidated cache and renew data.");
            _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(Translate("ReloadDataSuccess"), TimeSpan.FromSeconds(3.0)));
        }

        /// <summary>
        /// Only publishes QuitAppMessage after confirmation; the actual shutdown is left to
        /// whatever subscribes to that message.
        /// </summary>
        private async void OnQuitApp()
        {
            var confirmed = await _userDialogs.ConfirmAsync(Translate("QuitDialogDescription"),
                                                            Translate("QuitDialogTitle"),
                                                            Translate("Yes"),
                                                            Translate("No"));
            if (confirmed)
            {
                _messenger.Publish<QuitAppMessage>(new QuitAppMessage(this));
            }
        }

        /// <summary>
        /// Saves only when the settings service reports some change, so leaving an untouched screen
        /// writes nothing. The method returns whatever the navigation service reports for closing
        /// this view model.
        /// </summary>
        private async Task<bool> OnClose()
        {
            if (_settingsService.Changes.Has(SettingsChanged.Any))
            {
                _settingsService.Save();
            }

            return await NavigationService.Close(this);
        }
    }
}
