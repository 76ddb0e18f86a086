/*
 * Hosts the app's main tabs and rebuilds them whenever the set of active accounts changes, with
 * one tab view model per feature those accounts have. Initialize wires subscriptions tied to
 * ViewModelLifeTime. One runs a delayed gateway compatibility check each time the app becomes
 * active, and another navigates to the config screen when ShowConfigCommand runs. A third maps
 * features to tabs; each new tab list updates TabCount and makes the Forms presenter reload this
 * page. Prepare supplies the flag that decides whether the packet box tutorial opens after a delay
 * once the view appears. Every appearance also requests basic permissions after two seconds and
 * warns when notifications are denied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static quadaRa.Core.CoreApp;
using IPClient.Interfaces;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Utils;
using static System.Reactive.Disposables.Disposable;
using LogLevel = quadaRa.Core.Models.Logger.LogLevel;
using static quadaRa.Core.Resources.Strings;

namespace quadaRa.Core.ViewModels
{

    public class RootTabViewModel : BaseNavigationViewModel, IMvxViewModel<RootTabViewModel.RootTabViewModelParameters>
    {
        public class RootTabViewModelParameters
        {
            public bool ShowPacketBoxTutorial { get; set; }
        }
        
        private readonly IVariables _variables;
        private readonly ILogger _logger;
        private readonly IApplicationStateService _applicationStateService;
        private readonly ICompatibilityService _compatibilityService;
        private readonly IGalreRo _galreRo;
        private readonly IMvxViewModelLoader _viewModelLoader;
        
        private readonly IPermissionService _permissionService;
        private readonly IDeveloperModeService _developerModeService;
        private readonly IUserDialogs _userDialogs;
        private bool _showPacketBoxTutorial;

        public ReactiveCommand ShowConfigCommand { get; }
        public ReactiveProperty<List<object>> Tabs { get; }
        public ReactiveProperty<int> TabCount { get; }

        /// <summary>
        /// Each accessor searches the current tab list and yields null when no tab of that type
        /// exists.
        /// </summary>
        public HomeViewModel Home => Tabs.Value.FirstOrDefault(x => x is HomeViewModel) as HomeViewModel;
        public DeliveryViewModel Delivery => Tabs.Value.FirstOrDefault(x => x is DeliveryViewModel) as DeliveryViewModel;
        public SmartHomeViewModel SmartHome => Tabs.Value.FirstOrDefault(x => x is SmartHomeViewModel) as SmartHomeViewModel;

        public RootTabViewModel(IVariables variables,
            ILogger logger,
            IApplicationStateService applicationStateService,
            ICompatibilityService compatibilityService,
            IGalreRo galreRo,
            IMvxViewModelLoader viewModelLoader,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IPermissionService permissionService,
            IDeveloperModeService developerModeService,
            IUserDialogs userDialogs
        ) : base(logProvider, navigationService)
        {
            _variables = variables;
            _logger = logger;
            _applicationStateService = applicationStateService;
            _compatibilityService = compatibilityService;
            _galreRo = galreRo;
            _viewModelLoader = viewModelLoader;
            _permissionService = permissionService;
            _developerModeService = developerModeService;
            _userDialogs = userDialogs;
            // Any failure while building the reactive members is logged and then rethrown, so
            // construction still fails.
            try
            {
                Tabs = new ReactiveProperty<List<object>>(this, nameof(Tabs), new List<object>());
                TabCount = new ReactiveProperty<int>(this, nameof(TabCount), 0);
                ShowConfigCommand = new ReactiveCommand();
            }
            catch (Exception e)
            {
                logger.LogException(e);
                throw;
            }
        }

        public void Prepare(RootTabViewModelParameters parameter)
        {
            // A null parameter means no tutorial.
            _showPacketBoxTutorial = parameter?.ShowPacketBoxTutorial ?? false;
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                // The order matters because the subscriptions set up here are tied to
                // ViewModelLifeTime; the tutorial is shown once the page has appeared.
                CheckCompability();
                ShowConfigWhenIconIsPressed();
                CheckFeatures();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// Tab view models are loaded directly with default requests rather than navigated to, so
        /// they exist only as entries in Tabs.
        /// </summary>
        private object CreateHomeViewModel() => _viewModelLoader.LoadViewModel(MvxViewModelRequest.GetDefaultRequest(typeof(HomeViewModel)), null, null);
        private object CreateDeliveryViewModel() => _viewModelLoader.LoadViewModel(MvxViewModelRequest.GetDefaultRequest(typeof(DeliveryViewModel)), null, null);
        private object CreateSmartHomeViewModel() => _viewModelLoader.LoadViewModel(MvxViewModelRequest.GetDefaultRequest(typeof(SmartHomeViewModel)), null, null);

        private void ShowConfigWhenIconIsPressed()
        {
            // Each execution of the command is moved to the task pool and starts a navigation to
            // the config screen; the subscription ends with ViewModelLifeTime.
            ShowConfigCommand.Schedule(NextOn.TaskPool).SelectMany(x => Observable.FromAsync(() => Navigate<ViewModels.Config.ConfigViewModel>()))
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Runs on every switch to Active, not just the first, each time waiting
        /// CompatibilityCheckDelay before validating the gateway version on the task pool.
        /// </summary>
        private void CheckCompability()
        {
            //delay compatibility check to ensure that only one active account is in background.
            //cause refresh from last active account is active at foreground already.
            _applicationStateService.OnApplicationStateChanged.Schedule(NextOn.NewThread)
                .Where(state => state==ApplicationState.Active)
                .Delay(_variables.CompatibilityCheckDelay, Schedulers.TaskPool)
                .Subscribe((_) => {
                    _compatibilityService.ValidateGatewayVersion();
                })
                .DependsOn(ViewModelLifeTime);
        }

        private void CheckFeatures()
        {
            // Collects the features of all active accounts with duplicates removed. It disposes
            // the current tab view models, then creates a fresh one per feature; unknown features
            // give null, which is filtered out before Tabs is set. The dev-mode flag is read only
            // when accounts change. If it is on and no account offers SmartHome, a SmartHome tab
            // is appended. For example, one account with Package and Delivery and another with
            // Package alone give Home and Delivery tabs; dev mode adds SmartHome, for three tabs.
            _galreRo.ActiveAccounts.Schedule( NextOn.UI)
                .Select(accounts => accounts.SelectMany(acc=>acc.Features).Distinct().ToList())
                .WhereNotNull()
                .Do(_=> Tabs.Value.ForEach(vm => vm.DisposeIfDisposable()))
                .Select(features => features.Select(feature =>
                {
                    return feature switch
                    {
                        Feature.Package => CreateHomeViewModel(),
                        Feature.Delivery => CreateDeliveryViewModel(),
                        Feature.SmartHome => CreateSmartHomeViewModel(),
                        _ => null as object,
                    };
                })
                .Append(_developerModeService.IsDevModeActive.Value && !features.Contains(Feature.SmartHome) ? CreateSmartHomeViewModel() : null)
                .ToList()
                )
                .Subscribe(viewModels =>  Tabs.Value = viewModels.Where(x=> x!=null).ToList(), err => _logger.LogException(err))
                .DependsOn(ViewModelLifeTime);

            // Ignores the first value Tabs delivers to this subscription. After that, every new
            // list sets TabCount and asks the Forms page presenter to reload the page for
            // RootTabViewModel.
            Tabs.Skip(1).Subscribe(tabs =>
            {
                TabCount.Value = tabs.Count;
                Mvx.IoCProvider.Resolve<IMvxFormsPagePresenter>().ChangePresentation(new ReloadPagePresentationHint(typeof(RootTabViewModel)));
            }).DependsOn(ViewModelLifeTime);
        }

        private void ShowPacketBoxTutorialIfNeeded()
        {
            // The flag is cleared just before navigating, so appearances after that do not
            // schedule the tutorial again.
            if (_showPacketBoxTutorial)
            {
                // This subscription is tied to visibility rather than lifetime, so if the view
                // goes away before the delay ends the tutorial waits for its next appearance (a
                // reloaded page appears again); it is shown once.
                Observable.Timer(_variables.TutorialNavigationDelay, Schedulers.TaskPool)
                    .Do(_ => _showPacketBoxTutorial = false)
                    .SelectMany(_ => Observable.FromAsync(()=> Navigate<PacketBoxTutorialViewModel>()))
                    .Subscribe(_ =>
                    {
                        
                    }, err => _logger.LogException(err))
                    .DependsOn(ViewModelVisibility);
            }
        }

        public override void ViewAppeared()
        {
            // The tutorial is scheduled here rather than in Initialize, so its delay starts only
            // once the view is visible.
            base.ViewAppeared();
            ShowPacketBoxTutorialIfNeeded();

            // Runs on every appearance: two seconds later the basic permissions are requested on
            // the task pool. For each result, a denied notifications permission raises an alert
            // that is not awaited, so the loop does not wait for the user.
            Observable.Timer(TimeSpan.FromSeconds(2))
                .SelectMany(_ => Observable.FromAsync(() => _permissionService.RequestBasicPermissions(),
                    Schedulers.TaskPool))
                .Subscribe(result =>
                {
                    foreach (var item in result)
                    {
                        if (!item.isAllowed && item.permission==PermissionType.Notifications)
                            _userDialogs.AlertAsync(Translate("NotificationsDeniedText"), Translate("NotificationsDeniedTitle"));
                    }
                },
                    err => _logger.LogException(err))
                .DependsOn(this, "request basic permissions");
        }
    }

}
