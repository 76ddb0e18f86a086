/*
 * Edits one stored gateway account. Prepare hands in the account as it was saved, and Initialize
 * copies its fields into reactive properties and wires the commands, so Prepare must run first.
 * The connect pipeline drops taps that arrive while loading, with incomplete fields or with a
 * duplicate account. It then verifies the credentials through _galreRo, replaces the stored
 * account with the verified one and closes the screen. The header action asks before deleting the
 * account and goes to onboarding when it was the last one. Errors in either pipeline are logged,
 * clear IsLoading and show a dialog or toast instead of ending the command subscription.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using quadaRa.Http;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Config;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using static quadaRa.Core.CoreApp;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using quadaRa.Core.ViewModels.Config;
using System.Threading;
using System.Threading.Tasks;

namespace quadaRa.Core.ViewModels.AccountManagement
{
	public class EditConnectionViewModel
		: BaseSettingsViewModel,
		  IMvxViewModel
			  <AccountContainer,
				  AccountContainer>
	{
		public ReactiveCommand ConnectCommand { get; }
		public ReactiveProperty<string> Domain { get; }
		public ReactiveProperty<int> SipPort { get; }
		public ReactiveProperty<int> HttpPort { get; }
		public ReactiveProperty<string> Username { get; }
		public ReactiveProperty<string> GatewayName { get; }
		public ReactiveProperty<string> Password { get; }
		public ReactiveProperty<bool> IsLoading { get; }

		private readonly IUserDialogs _userDialogs;
		private readonly ICachingService _cachingService;
		private readonly ILogger _logger;
		private readonly IGalreRo _galreRo;
		private readonly IAccountManager _accountManager;
		/// <summary>
		/// The account as the screen opened with it; edits never change it, so the save, duplicate
		/// check and delete can still find the stored entry by its original domain and username.
		/// </summary>
		private AccountContainer _oldAccount;

		public EditConnectionViewModel(
										IUserDialogs userDialogs,
										ICachingService cachingService,
										ILogger logger,
										IMvxLogProvider logProvider,
										IMvxNavigationService navigationService,
										IConfigSettingAvailability configSettingAvailability,
										IGalreRo galreRo,
										IAccountManager accountManager) : base(logProvider, navigationService, galreRo, configSettingAvailability)
		{
			_userDialogs = userDialogs;
			_cachingService = cachingService;
			_logger = logger;
			_galreRo = galreRo;
			_accountManager = accountManager;

			// Turns on the header action with a delete icon, which ActionCommand handles in
			// Initialize.
			HasAction.Value = true;
			ActionIcon.Value = "ic_delete.png";
			CanGoBack.Value = true;
			ConnectCommand = new ReactiveCommand();
			Domain = new ReactiveProperty<string>(this, nameof(Domain), string.Empty);
			SipPort = new ReactiveProperty<int>(this, nameof(SipPort), Constants.SslSipPort);
			// Only a starting value; the Domain subscription in Initialize sets HttpPort from the
			// domain.
			HttpPort = new ReactiveProperty<int>(this, nameof(HttpPort), 5061);
			Username = new ReactiveProperty<string>(this, nameof(Username), string.Empty);
			Password = new ReactiveProperty<string>(this, nameof(Password), string.Empty);
			GatewayName = new ReactiveProperty<string>(this, nameof(GatewayName), string.Empty);
			IsLoading = new ReactiveProperty<bool>(this, nameof(IsLoading), false);
		}


		public void Prepare(AccountContainer accountContainer)
		{
			_oldAccount = accountContainer;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
			Domain.Value = _oldAccount.Domain;
			Username.Value = _oldAccount.Username;
			Password.Value = _oldAccount.Password.AsString();
			// A stored account without a SIP port falls back to the same default the constructor
			// uses.
			SipPort.Value = _oldAccount.SipPort ?? Constants.SslSipPort;
			GatewayName.Value = _oldAccount.GatewayName ?? string.Empty;

			Domain
				.Subscribe(domain =>
				{
					// Uses a port written in the domain string when GetPort finds one, otherwise
					// Constants.SslApiPort, also when the domain is null.
					HttpPort.Value = domain?.GetPort() ?? Constants.SslApiPort;
				})
				.DependsOn(this);

			// IsLoading is checked first, so a second tap during verification is dropped quietly.
			// The duplicate check comes last because it may show a dialog. Loading is switched on
			// only after all three filters pass.
			ConnectCommand
				.Where(x => !IsLoading)
				.Where(x => IsLoginDataComplete())
				.Where(x => IsNotDuplicateAccount())
				.Do(x => IsLoading.Value = true)
				.SelectMany(x =>
					_galreRo.Verify(Domain.Value.ConvertToDomain(), Username.Value, Password.Value.AsSecureString())
						.Catch<IAccount, Exception>(err => this.CatchLoginError<IAccount>(err))
				)
				.Do(acc => 
				{
					_logger.Log($"Verified login -> {acc.ApiBaseUrl}", LogLevel.Info, LogCategory.SipInfo);
				})
				.SelectMany(acc =>
				{
					// Saving and closing run on the task pool. IsLoading is cleared only after the
					// close finishes; if either step throws, CatchLoginError clears it instead.
					return
						Observable.FromAsync(async () =>
						{
							await SaveNewGatewaySettings(acc);
							await NavigationService.Close(this);
							IsLoading.Value = false;
							return Unit.Default;
						}, Schedulers.TaskPool)
						.Catch<Unit, Exception>(err => this.CatchLoginError<Unit>(err));
				})
				.Subscribe()
				.DependsOn(this);

			ActionCommand
				.SelectMany(_ =>
					ConfirmDelete()
						.Catch<Unit, Exception>(err => this.CatchDeleteError<Unit>(err))
				)
				.Subscribe()
				.DependsOn(ViewModelLifeTime);
		}

		private bool IsLoginDataComplete()
		{
			return
				!string.IsNullOrWhiteSpace(Username.Value) &&
				!string.IsNullOrWhiteSpace(Password.Value) &&
				!string.IsNullOrWhiteSpace(Domain.Value) &&
				SipPort.Value != default;
		}

		private async Task SaveNewGatewaySettings(IAccount login)
		{
			// Looked up with the original credentials, because the edited ones may already differ
			// from the stored entry.
			var account = _accountManager.Accounts.FirstOrDefault
			(
				account =>
					account.HasSameCredentials(_oldAccount.Domain, _oldAccount.Username)
			);

			// The SIP port typed here goes with the verified account.
			((Account) login).SipPort = SipPort.Value;
			// The verified account may have taken over the stored SIP client (AccountManager.UpdateAccount);
			// one on another port ends here, so the next door-call look-up registers on the new port.
			if (login.SipClient != null && login.SipClient.SipPort != SipPort.Value)
				login.Dispose();

			// Only when the verified account differs from the stored one (or its SIP port does) is
			// the old entry swapped out, so re-saving identical data keeps the account in place
			// and only logs in again.
			if (!login.Equals(account) || account.SipPort != login.SipPort)
			{
				_accountManager.DeactivateAccount(account);
				_galreRo.Logout(account).FireAndForget();
				_accountManager.RemoveAccount(account);
				_accountManager.AddAccount(login);
				_accountManager.ActivateAccount(login);
			}

			// Runs whether or not the entry was swapped, and is not awaited, so the screen closes
			// without waiting for the login.
			_galreRo.Login(login).FireAndForget();

			// After settings have been saved delete outdated caching entries
			try
			{
				// A failed cleanup is only logged, so it never undoes or fails a save that has
				// already happened.
				_cachingService.Vacuum();
			}
			catch(Exception ex)
			{
				_logger.LogException(ex, LogLevel.Error, LogCategory.Other);
			}
		}

		/// <summary>
		/// Logs at warning level, clears the loading state and alerts the user. It returns an empty
		/// sequence so the caller's pipeline keeps running.
		/// </summary>
		private IObservable<T> CatchLoginError<T>(Exception err)
		{
			_logger.LogException(err, LogLevel.Warning, LogCategory.Other);
			IsLoading.Value = false;
			ShowLoginFailDialog();

			return Observable.Empty<T>();
		}

		/// <summary>
		/// Same pattern as CatchLoginError, but it reports the failure with a toast instead of an
		/// alert.
		/// </summary>
		private IObservable<T> CatchDeleteError<T>(Exception err)
		{
			_logger.LogException(err, LogLevel.Warning, LogCategory.Other);
			IsLoading.Value = false;
			_userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("DeleteGatewayFailedToast")));

			return Observable.Empty<T>();
		}

		private bool IsNotDuplicateAccount()
		{
			// Passes when no stored account has the same username and an equal domain.
			if
			(
				_accountManager.Accounts.All
				(
					x => x.Username != Username.Value || !x.Domain.DomainsEqual(Domain)
				)
			)
			{
				return true;
			}

			// A match is allowed only when it is the account being edited, with its username and
			// domain unchanged. For example, when editing "a" on X while "b" on Y is stored,
			// typing b and Y matches, differs from a and X, and is refused.
			if
			(
				Username.Value == _oldAccount.Username &&
				((string)Domain).DomainsEqual(_oldAccount.Domain)
			)
			{
				return true;
			}

			ShowDuplicateAccountDialog();
			return false;
		}

		/// <summary>
		/// The alert is started but not awaited, so CatchLoginError returns its empty sequence at
		/// once.
		/// </summary>
		private void ShowLoginFailDialog()
			=> Observable.FromAsync
					(
						() => _userDialogs.AlertAsync(Translate("LoginFailDescription"), Translate("ConnectionFail"), Translate("OK"))
					)
					.Subscribe()
					.DependsOn(this, "LoginFailDescription");

		private void ShowDuplicateAccountDialog()
			=> Observable.FromAsync
					(
						() => _userDialogs.AlertAsync(Translate("LoginFailDuplicateAccountDescription"), Translate("LoginFailDuplicateAccountTitle"), Translate("OK"))
					)
					.Subscribe()
					.DependsOn(this, "LoginFailDuplicateAccountDescription");

		private IObservable<Unit> ConfirmDelete()
		{
			// Decided once, when delete is tapped and before the dialog opens; it picks both the
			// dialog text and which navigation follows.
			var lastGateway = _accountManager.Accounts.Count == 1;

			return
				Observable.FromAsync(() => lastGateway ?
					_userDialogs.ConfirmAsync(Translate("LastGatewayDeleteConfirmDialog"), Translate("LastGatewayDeleteConfirmTitle"), Translate("GatewayDeleteConfirmTitle"), Translate("Cancel"), CancellationToken.None) :
					_userDialogs.ConfirmAsync(Translate("GatewayDeleteConfirmDialog"), Translate("GatewayDeleteConfirmTitle"), Translate("GatewayDeleteConfirmTitle"), Translate("Cancel"), CancellationToken.None))
				.SelectMany(delete =>
				{
					return delete ?
						Observable.FromAsync(async () =>
						{
							// The account is looked up with the values the screen opened with, so an
							// edited but unsaved domain or username still finds the stored entry.
							var account = _accountManager.Accounts.FirstOrDefault(account => account.HasSameCredentials(_oldAccount.Domain, _oldAccount.Username));

							// The stored entry is deactivated and removed before the logout is
							// started, and the logout is not awaited.
							_accountManager.DeactivateAccount(account);
							_accountManager.RemoveAccount(account);
							_galreRo.Logout(account).FireAndForget();
							// With no accounts left, the app goes to gateway search in onboarding
							// mode and the back stack is cleared.
							if (lastGateway)
							{
								await Navigate<GatewaySearchViewModel, AccountContainer>(new AccountContainer { ActionType = AccountAction.Onboarding });
								await NavigationService.ChangePresentation(new ClearBackstackPresentationHint());
							}
							else
							{
								await NavigationService.Close(this);
							}

							// On both paths the connection overview is asked to reload, so it no
							// longer lists the removed account.
							await NavigationService.ChangePresentation(new ReloadPagePresentationHint(typeof(ConnectionOverviewViewModel)));

							IsLoading.Value = false;

							return Unit.Default;
						}, Schedulers.TaskPool) :
						Observable.Empty<Unit>();

				});
		}
	}
}
