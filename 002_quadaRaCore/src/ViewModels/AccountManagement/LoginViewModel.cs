/*
 * View model for logging in to a gateway account. Prepare receives the AccountContainer that holds
 * the domain and action type. Initialize wires LoginCommand into a reactive pipeline: it filters
 * out invalid or duplicate input, verifies the credentials with the gateway, stores them in the
 * container, then completes the login. Completing saves settings, adds and activates the account,
 * requests call permissions when needed, and navigates based on whether this is onboarding. Verify
 * and completion errors are logged, clear the loading flag, and show an alert, while the command
 * subscription keeps working.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static quadaRa.Core.CoreApp;
using IPClient.Interfaces;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Config;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Resources.Values;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Config;

namespace quadaRa.Core.ViewModels.AccountManagement
{
    public class LoginViewModel : BaseNavigationViewModel, IMvxViewModel<AccountContainer, AccountContainer>
    {
        public ReactiveCommand LoginCommand { get; }

        public ReactiveAsyncCommand ForgotPasswordCommand { get; }

        public ReactiveProperty<string> GatewayName { get; }

        public ReactiveProperty<string> Username { get; }

        public ReactiveProperty<string> Password { get; }

        /// <summary>
        /// Set by Prepare, which must run before Initialize, since Initialize reads its Domain in
        /// the duplicate check and the gateway lookup.
        /// </summary>
        private AccountContainer _accountContainer;

        private readonly ILogger _logger;

        private readonly ISettingsService _settingsService;

        private readonly IUserDialogs _userDialogs;

        private readonly IBackgroundService _backgroundService;

        private readonly IPermissionService _permissionService;

        private readonly IGalreRo _galrero;

        private readonly IAccountManager _accountManager;

        public LoginViewModel(
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            ILogger logger,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IBackgroundService backgroundService,
            IPermissionService permissionService,
            IGalreRo galrero,
            IAccountManager accountManager) : base(logProvider, navigationService)
        {
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _logger = logger;
            _backgroundService = backgroundService;
            _permissionService = permissionService;
            _galrero = galrero;
            _accountManager = accountManager;

            LoginCommand = new ReactiveCommand();
            // Passes the current username and the domain, which is null if Prepare has not run.
            ForgotPasswordCommand = new ReactiveAsyncCommand(() => Navigate<ForgotPasswordViewModel, (string, string)>((Username, _accountContainer?.Domain)));

            Username = new ReactiveProperty<string>(this, nameof(Username), string.Empty);
            Password = new ReactiveProperty<string>(this, nameof(Password), string.Empty);

            GatewayName = new ReactiveProperty<string>(this, nameof(GatewayName), string.Empty);

            Title = Translate(nameof(CommonStrings.LoginConfiguration));

            CanGoBack.Value = true;
        }

        public void Prepare(AccountContainer parameter)
        {
            _accountContainer = parameter;

            // The initial name from the container; Initialize replaces it with the name the
            // gateway reports, if that lookup succeeds.
            GatewayName.Value = _accountContainer.GatewayName;
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; RaisePropertyChanged(() => IsLoading); }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Taps are dropped while a login is in flight, when the username is blank or the
            // password is empty, and for duplicates. Each Catch sits inside its SelectMany, so a
            // failed attempt ends only that inner sequence and later taps still run. IsLoading is
            // reset only in CatchError; on success the page is navigated away from.
            LoginCommand
                .Where(x => !IsLoading)
                .Where(x => !string.IsNullOrWhiteSpace(Username) && Password.Value.Length > 0)
                .Where(x =>
                {
                    // Passes when no stored account has this username on an equal domain;
                    // otherwise it shows the duplicate alert and drops the tap.
                    if (_accountManager.Accounts.All(account => account.Username != Username || !DomainConverter.DomainsEqual(account.Domain, _accountContainer.Domain))) return true;
                    ShowDuplicateAccountDialog();
                    return false;
                })
                .Do(x => IsLoading = true)
                .Do(_ => _logger.Log("Checking connection to gateway and getting features...", LogLevel.Info))
                .SelectMany(_ =>
                    _galrero.Verify(DomainConverter.ConvertToDomain(_accountContainer.Domain), Username, Password.Value.AsSecureString()).Catch<IAccount, Exception>(err => CatchError<IAccount>(err))
                )
                .Do(acc =>
                {
                    _logger.Log("Verify successful -> " + acc.ApiBaseUrl);

                    // The credentials are written to the container only after verification
                    // succeeds.
                    _accountContainer.Username = Username;
                    _accountContainer.Password = Password.Value.AsSecureString();
                })
                .SelectMany(acc =>
                    Observable.FromAsync(() => OnCompleteLogin(acc), Schedulers.TaskPool).Catch<Unit, Exception>(err => CatchError<Unit>(err))
                )
                .Subscribe()
            .DependsOn(this);

            // Runs after the command is wired; a failure is only logged, keeping the name from
            // Prepare.
            try
            {
                (string _, string Name, string _, Version _) = await _galrero.CheckGateway(_accountContainer.Domain);
                // Only the name element of the gateway's reply is used.
                GatewayName.Value = Name;
            }
            catch (Exception err)
            {
                _logger.LogException(err);
            }
        }

        private async Task OnCompleteLogin(IAccount account)
        {
            // Settings and the account are stored before permissions and navigation.
            SetConnectionDataToSettingsAndSave(account);

            // The permission request and background service start happen only for accounts with
            // the SIP or WebRTC feature.
            if (account.Features.Contains(Feature.Sip) || account.Features.Contains(Feature.Webrtc))
            {
                await _permissionService.RequestSipPermissions();
                _backgroundService.Init();
            }

            // Onboarding goes to the root tabs with a cleared stack; every other action type
            // returns to the connection overview.
            if (_accountContainer.ActionType == AccountAction.Onboarding)
            {
                await NavigateToHomeViewModelAndClearBackstack(account);
            }
            else
            {
                await NavigateToConnectionOverview(account);
            }
        }

        /// <summary>
        /// Sets the connection data to mobile apps settings and save it.
        /// </summary>
        /// <param name="account">The data set containing the gateway and user's informations</param>
        private void SetConnectionDataToSettingsAndSave(IAccount account)
        {
            // Set before Save, so this flag is persisted by that call.
            _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = true;

            _settingsService.Save();

            _accountManager.AddAccount(account);
            _accountManager.ActivateAccount(account);

            // The gateway login is not awaited; LogError records any failure.
            _galrero.Login(account).LogError().FireAndForget();
        }

        /// <summary>
        /// Navigates to the main view model of the app.
        /// </summary>
        private async Task NavigateToHomeViewModelAndClearBackstack(IAccount account)
        {
            // This bundle tells the presenter to clear the navigation stack for this navigation.
            var bundle = new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
            {
                {
                    "NavigationCommand", "ClearStack"
                }
            });

            // The tutorial flag is true only when Features is non-null and contains PacketBox.
            await Navigate<RootTabViewModel, RootTabViewModel.RootTabViewModelParameters>(new RootTabViewModel.RootTabViewModelParameters
            {
                ShowPacketBoxTutorial = account.Features?.Contains(Feature.PacketBox) == true
            }, bundle, false);

            await NavigationService.ChangePresentation(new ClearBackstackPresentationHint(null));
        }

        private async Task NavigateToConnectionOverview(IAccount account)
        {
            // Clears back to the connection overview, closes this view model, then asks the
            // presenter to reload that page.
            await NavigationService.ChangePresentation(new ClearBackstackPresentationHint(typeof(ConnectionOverviewViewModel)));
            await NavigationService.Close(this);

            await NavigationService.ChangePresentation(new ReloadPagePresentationHint(typeof(ConnectionOverviewViewModel)));
        }

        /// <summary>
        /// Returns an empty sequence so the failing branch completes without a value and the outer
        /// subscription stays alive.
        /// </summary>
        private IObservable<T> CatchError<T>(Exception err)
        {
            _logger.LogException(err, logLevel: LogLevel.Warning);
            IsLoading = false;

            ShowLoginFailDialog();

            return Observable.Empty<T>();
        }

        private void ShowLoginFailDialog()
        {
            Observable.FromAsync(() => _userDialogs.AlertAsync(Translate("LoginFailDescription"), Translate("ConnectionFail"), Translate(nameof(CommonStrings.OK))))
                .Subscribe()
                .DependsOn(this, "LoginFailDescription");
        }

        private void ShowDuplicateAccountDialog()
        {
            Observable.FromAsync(() => _userDialogs.AlertAsync(Translate("LoginFailDuplicateAccountDescription"), Translate("LoginFailDuplicateAccountTitle"), Translate(nameof(CommonStrings.OK))))
                .Subscribe()
                .DependsOn(this, "LoginFailDuplicateAccountDescription");
        }
    }
}
