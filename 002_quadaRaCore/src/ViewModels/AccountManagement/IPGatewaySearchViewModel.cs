/*
 * Drives the screen where a gateway address is typed in by hand. Prepare fills the text field from
 * the incoming AccountContainer. On each appearance ConnectCommand is linked to a reachability
 * check, and a reachable address is stored in the container before moving on to login.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Connectivity.Abstractions;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Config;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.AccountManagement
{
    public class IPGatewaySearchViewModel : BaseNavigationViewModel, IMvxViewModel<AccountContainer>
    {
        private readonly IVariables _variables;

        private readonly IGalreRo _galreRo;

        private readonly IConnectivity _connectivity;

        private readonly IUserDialogs _userDialogs;

        private AccountContainer _accountContainer;

        private bool _isLoading;  
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                // Raised by hand because this plain property is not a ReactiveProperty like
                // Domain.
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public ReactiveCommand ConnectCommand { get; private set; }

        public ReactiveProperty<string> Domain { get; set; }

        public IPGatewaySearchViewModel(IGalreRo galreRo, IConnectivity connectivity, IUserDialogs userDialogs, IVariables variables, IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _galreRo = galreRo;
            _connectivity = connectivity;
            _variables = variables;
            _userDialogs = userDialogs;
            ConnectCommand = new ReactiveCommand();
            Domain = new ReactiveProperty<string>(this, nameof(Domain), string.Empty);
            Title = Translate("GatewaySearch");
            IsLoading = false;
            CanGoBack.Value = true;
        }

        public void Prepare(AccountContainer parameter)
        {
            _accountContainer = parameter;
            // Shows the stored domain converted back to the entered form, or an empty field when
            // none is set.
            Domain.Value = _accountContainer.Domain != null ? DomainConverter.ConvertFromDomain(_accountContainer.Domain) : string.Empty;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Resets the spinner when returning to this screen, such as coming back from login.
            IsLoading = false;

            // Blank or whitespace input is ignored without any message. The spinner runs from the
            // press until the reachability result arrives.
            ConnectCommand
                .Where(x => !string.IsNullOrWhiteSpace(Domain.Value))
                .Do(x => IsLoading = true)
                .SelectMany(x => IsRemoteReachable(Domain.Value))
                .Subscribe(async connectable =>
                {
                    IsLoading = false;

                    if (connectable)
                    {
                        // The typed value is stored in converted domain form, and the SIP port is
                        // set to SslSipPort on every successful connect.
                        _accountContainer.Domain = DomainConverter.ConvertToDomain(Domain.Value);
                        _accountContainer.SipPort = Constants.SslSipPort;
                        await Continue();
                    }
                    else
                    {
                        await _userDialogs.AlertAsync(Translate("ConnectionIPFailDescription"), Translate("ConnectionFail"), Translate("OK"));
                    }
                }).DependsOn(ViewModelVisibility);
        }

        private async Task Continue()
        {
            await Navigate<LoginViewModel, AccountContainer>(_accountContainer);
        }

        /// <summary>
        /// Uses the same two-step check as the discovery screen: the given port or SslApiPort
        /// first, then the given port or 80.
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
