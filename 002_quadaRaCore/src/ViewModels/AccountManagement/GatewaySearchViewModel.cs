/*
 * Drives the screen that discovers gateways on the local network and lets the user pick one. Each
 * time the view appears, FindGateways lists gateways as the search service reports them. It also
 * sets up a subscription that checks whether a selected gateway can be reached. Items pass a
 * selection back through SsdpItemSelected into the _onGatewaySelected subject. A reachable choice
 * writes the domain into the shared AccountContainer and opens the login screen. The IP search
 * command hands the same container to the manual entry screen.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Connectivity.Abstractions;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Config;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Ssdp;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.ViewModels.AccountManagement
{
    public class GatewaySearchViewModel : BaseNavigationViewModel, IMvxViewModel<AccountContainer, AccountContainer>, ISsdpSelectListener
    {
        private readonly IGatewaySearchService _gatewaySearchService;

        private readonly IConnectivity _connectivity;

        private readonly IUserDialogs _userDialogs;

        private readonly IVariables _variables;

        /// <summary>
        /// Set in Prepare and passed on when navigating to the login and IP search screens; a
        /// successful reachability test overwrites its domain and credentials.
        /// </summary>
        private AccountContainer _accountContainer;
        public ObservableCollection<SsdpViewModelItem> Gateways { get; }

        public MvxAsyncCommand NavigateIPGatewaySearchViewModelCommand { get; }

        private readonly Subject<SsdpViewModelItem> _onGatewaySelected = new Subject<SsdpViewModelItem>();
        public ReactiveProperty<bool> IsWaitingForFirstGateway { get; }
        
        public ReactiveProperty<bool> NothingFound { get; }

        public GatewaySearchViewModel(
            ISettingsService settingsService, 
            IGatewaySearchService gatewaySearchService,
            IConnectivity connectivity,
            IUserDialogs userDialogs,
            IVariables variables,
            IMvxLogProvider logProvider, 
            IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _gatewaySearchService = gatewaySearchService;
            _connectivity = connectivity;
            _userDialogs = userDialogs;
            _variables = variables;
            NavigateIPGatewaySearchViewModelCommand = new MvxAsyncCommand(NavigateIPGatewaySearchViewModel);
            Gateways = new ObservableCollection<SsdpViewModelItem>();

            Title = Translate("GatewaySearch");
            // Defaults to no back navigation; Prepare re-enables it for every action type except
            // onboarding.
            CanGoBack.Value = false;

            IsWaitingForFirstGateway = new ReactiveProperty<bool>(this, nameof(IsWaitingForFirstGateway));
            NothingFound = new ReactiveProperty<bool>(this, nameof(NothingFound));
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Emptied here because each ViewAppearing starts a new search that appends to this
            // list and numbers items from its count.
            Gateways.Clear();
        }

        public void Prepare(AccountContainer parameter)
        {
            _accountContainer = parameter;

            if (_accountContainer.ActionType == AccountAction.Onboarding)
            {
                CanGoBack.Value = false;
                HasAction.Value = true;
                ActionText.Value = Translate("DemoMode");
                // During onboarding the header action opens demo mode instead of going back.
                ActionCommand.Subscribe(_ => { NavigateDemoMode(); }).DependsOn(this);
            }
            else
            {
                CanGoBack.Value = true;
            }
        }


        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Search and selection handling are set up again on every appearance, both tied to
            // ViewModelVisibility.
            FindGateways();
            SetupSelectGatewayAndTestConnectionSubscription();
        }

        private void FindGateways()
        {
            NothingFound.Value = false;
            IsWaitingForFirstGateway.Value = true;
            // Rx Timeout restarts after each emitted gateway, so the search ends once no new
            // gateway arrives within GatewaySearchTimeout of the previous one.
            _gatewaySearchService
                .OnGatewayFound
                .Timeout(_variables.GatewaySearchTimeout, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .Subscribe(gateway =>
                {
                    // The display index comes from the current count, so the first gateway gets 1
                    // and the third gets 3.
                    Gateways.Add(new SsdpViewModelItem(this, gateway, Gateways.Count + 1));
                    IsWaitingForFirstGateway.Value = false;
                },
                e =>
                {
                    // Only an empty list counts as nothing found; a timeout after at least one
                    // result leaves the list as it is.
                    if (Gateways.Count == 0)
                    {
                        NothingFound.Value = true;
                        IsWaitingForFirstGateway.Value = false;
                    }
                }).DependsOn(ViewModelVisibility);
        }

        private void SetupSelectGatewayAndTestConnectionSubscription()
        {
            // Selections made while a test is running are dropped by the Where filter until the
            // subscriber resets this flag.
            var isTesting = false;
            _onGatewaySelected
                .Where(x => !isTesting)
                .Do(x =>
                {
                    x.IsLoading = true;
                    isTesting = true;
                })
                .SelectMany(x => IsRemoteReachable(x.Domain)
                    .ToObservable()
                    .Do(result => { x.IsLoading = false; })
                    .Do(result =>
                    {
                        // Only a reachable gateway is stored, and its username and password are
                        // cleared so the login screen starts empty.
                        if (result)
                        {
                            _accountContainer.Domain = x.Domain;
                            _accountContainer.Username = string.Empty;
                            _accountContainer.Password = string.Empty.AsSecureString();
                        }
                    }))
                .Subscribe(async result =>
                {
                    // Cleared before awaiting navigation or the alert, so a new selection is
                    // accepted while the alert is still open.
                    isTesting = false;

                    if (result)
                    {
                        await NavigateLoginViewModel();
                    }
                    else
                    {
                        await _userDialogs.AlertAsync(Translate("ConnectionFailDescription"), Translate("ConnectionFail"), Translate("OK"));
                    }
                }).DependsOn(ViewModelVisibility);
        }

     
        /// <summary>
        /// Called by list items; it pushes the item into the test pipeline built in
        /// SetupSelectGatewayAndTestConnectionSubscription.
        /// </summary>
        public void SsdpItemSelected(SsdpViewModelItem item)
        {
            _onGatewaySelected.OnNext(item);
        }

        private async Task NavigateLoginViewModel()
        {
            await Navigate<LoginViewModel, AccountContainer>(_accountContainer);
        }

        private async Task NavigateIPGatewaySearchViewModel()
        {
            await Navigate<IPGatewaySearchViewModel, AccountContainer>(_accountContainer);  
        }

        private async void NavigateDemoMode()
        {
            await NavigationService.Navigate<DemoModeStartViewModel>();
        }

        /// <summary>
        /// Tries the host first on the domain's own port or SslApiPort, then on the domain's port
        /// or 80. If the domain includes a port, both attempts use that port.
        /// </summary>
        private async Task<bool> IsRemoteReachable(string domain)
        {
            if (await _connectivity.IsRemoteReachable(
                DomainConverter.ConvertToDomain(domain).RemoveProtocol().RemovePort(),
                DomainConverter.ConvertToDomain(domain).GetPort() ?? Constants.SslApiPort))
            {
                return true;
            }

            return await _connectivity.IsRemoteReachable(
                DomainConverter.ConvertToDomain(domain).RemoveProtocol().RemovePort(),
                DomainConverter.ConvertToDomain(domain).GetPort() ?? 80);
        }
    }
}
