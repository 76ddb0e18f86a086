/*
 * Builds the main settings menu as a list of rows, each opening a sub-page or action, and keeps
 * that list current. Initialize builds the rows from the first active account, then subscribes to
 * account changes and demo mode. An account change rebuilds the list and reloads the page, and
 * demo mode swaps the first row. ViewAppearing needs Initialize to have run first, since it uses
 * the connection row. It starts a repeating status check whose per-account results AggregateStatus
 * folds into one value. Closing asks whether to keep pending settings changes.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static quadaRa.Core.CoreApp;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace quadaRa.Core.ViewModels.Config
{
    public class ConfigViewModel : BaseSettingsViewModel
    {
        private readonly IFeedbackService _feedbackService;
        private readonly IUserDialogs _userDialogs;
        private readonly ISettingsService _settingsService;
        private readonly IAccountManager _accountManager;
        private ConfigViewItem _connectionConfigViewItem;
        private ConfigViewItem _demoModeConfigViewItem;
        private readonly List<string> _soundFileNames;

        public MvxCommand<ConfigViewItem> ConfigViewItemSelectedCommand { get; }
        public List<ConfigViewItem> ConfigViewItems { get; private set; } = new List<ConfigViewItem>();

        public ConfigViewModel(IFeedbackService feedbackService, IUserDialogs userDialogs, ISettingsService settingsService, IFileAccess fileAccess, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IConfigSettingAvailability configSettingAvailability, IGalreRo galreRo, IAccountManager accountManager) : base(logProvider, navigationService, galreRo, configSettingAvailability)
        {
            _accountManager = accountManager;
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _feedbackService = feedbackService;
            // Only the ringtone wav assets are read, and Replace removes every ".wav", so
            // "door.wav" becomes "door".
            _soundFileNames = fileAccess.GetAssetFilePaths("Ringtones", "wav").Select(path => fileAccess.GetFileName(path).Replace(".wav", "")).ToList();
           
            // Going back runs OnClose, which may prompt to save, and is allowed only while
            // CanGoBack is true, which is set just below.
            GoBackCommand = new ReactiveAsyncCommand(OnClose, () => (bool)CanGoBack);
            // Selecting a row runs that row's own action, so the demo row's empty action makes
            // selecting it do nothing.
            ConfigViewItemSelectedCommand = new MvxCommand<ConfigViewItem>(x => x.OnClick());
            CanGoBack.Value = true;

            Title = Translate("Config");
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            CreateConfigViewItems(bcm.ActiveAccounts.Value.FirstOrDefault());
            UpdateConfigViewItemsWhenAccountChanges();
            UpdateConnectionConfigItemWhenInDemoMode();
        }

        private void UpdateConnectionConfigItemWhenInDemoMode()
        {
            IsDemoModeActive.Subscribe(x =>
            {
                // Index 0 must hold the connection row or its demo replacement.
                // CreateConfigViewItems adds the connection row first on every build, so this
                // holds after a rebuild too.
                ConfigViewItems[0] = x ? _demoModeConfigViewItem : _connectionConfigViewItem;
                RaisePropertyChanged(() => ConfigViewItems);
            }).DependsOn(ViewModelLifeTime);
        }

        private void UpdateConfigViewItemsWhenAccountChanges()
        {
            bcm.ActiveAccounts
                .Select(accs => accs?.FirstOrDefault())
                .WhereNotNull()
                .Do(x => CreateConfigViewItems(bcm.ActiveAccounts.Value.FirstOrDefault()))
                .Do(_ => NavigationService.ChangePresentation(new ReloadPagePresentationHint(GetType())))
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// The connection and demo rows are kept in fields so that demo mode, status updates and
        /// ViewAppearing can reach them. Each rebuild replaces both.
        /// </summary>
        private void CreateConfigViewItems(IAccount firstAccount)
        {
            var list = new List<ConfigViewItem>();

            _connectionConfigViewItem = new ConfigViewItem(Translate("Connections"), "ic_connection.png", async () =>
            {
                await ShowConnectionOverviewModel();
            })
            {ConnectionStatus = LastOverallStatus()};

            _demoModeConfigViewItem = new ConfigViewItem(Translate("DemoModeNotAvailable"), null, () => { })
            {
                IsActive = false
            };

            list.Add(_connectionConfigViewItem);
            list.Add(new ConfigViewItem(Translate("General"), "ic_settings.png", async () =>
            {
                await ShowGeneralViewModel();
            }));
            list.Add(new ConfigViewItem(Translate("DoorSettings"), "ic_call_accept_black.png", async () =>
            {
                await ShowIncomingCallsConfigViewModel();
            }));
            list.Add(new ConfigViewItem(Translate("LogFiles"), "ic_log.png", async () =>
            {
                await ShowLogViewModel();
            }));
            // Feedback is sent for a specific account, so the row is left out when there is none.
            if (firstAccount != null)
                list.Add(new ConfigViewItem(Translate("Feedback"), "ic_feedback.png", async () =>
                {
                    await ShowFeedback(firstAccount);
                }));

            list.Add(new ConfigViewItem(Translate("Imprint"), "ic_info.png", async () =>
            {
                await ShowImprintViewModel();
            }));

            ConfigViewItems = list;
            this.RaiseAllPropertiesChanged();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _connectionConfigViewItem.IsActive = !(bool)IsDemoModeActive;
            RaisePropertyChanged(() => IsDemoModeActive);
            
            // This runs on every appearance and starts a new status subscription each time.
            UpdateConnectionStatusPeriodically();
        }

        private void UpdateConnectionStatusPeriodically()
        {
            // Waits one check interval, then checks every account in turn and folds the results
            // starting from Inactive. Repeat then restarts the wait, so a round begins only after
            // the previous one completes. The subscription is bound to ViewModelVisibility.
            Observable
                .Timer(Constants.ConnectionStatusCheckInterval, Schedulers.TaskPool)
                .SelectMany(x => Observable
                    .For(_accountManager.Accounts, acc => bcm.CheckAccountStatus(acc).Select(status => (acc, status)))
                    .Aggregate(AccountStatus.Inactive, (all, next) => AggregateStatus(all, next.Item2))
                )
                .Repeat()
                .Subscribe(overallStatus => _connectionConfigViewItem.ConnectionStatus = overallStatus)
                .DependsOn(ViewModelVisibility);

            // Shows the stored statuses at once, rather than waiting for the first timed round.
            _connectionConfigViewItem.ConnectionStatus = LastOverallStatus();
        }

        /// <summary>
        /// Uses only active accounts and their last known status. With none, the seed value
        /// Inactive is returned.
        /// </summary>
        private AccountStatus LastOverallStatus()
        {
            return _accountManager.Accounts
                .Where(a => a.IsActive)
                .Select(x => x.LastStatus)
                .Aggregate(AccountStatus.Inactive, AggregateStatus);
        }

        /// <summary>
        /// Merges one account's status into the running total. Online then ApiOffline: Inactive
        /// with Online gives Online, and Online with ApiOffline gives SipOffline plus
        /// PaketBoxOffline. ApiOffline then Online: the total becomes ApiOffline, then also
        /// SipOffline plus PaketBoxOffline. A pair that matches no rule keeps the running total.
        /// </summary>
        private AccountStatus AggregateStatus(AccountStatus all, AccountStatus one)
        {
            if (all == AccountStatus.Inactive && one == AccountStatus.Online)
                return AccountStatus.Online;

            // This is checked before the combined rule, so a first API-offline result stays
            // ApiOffline.
            if (all == AccountStatus.Inactive && one.HasFlag(AccountStatus.ApiOffline))
                return AccountStatus.ApiOffline;

            if (all == AccountStatus.Inactive || (all == AccountStatus.Online))
                if (one.HasFlag(AccountStatus.ApiOffline) || one.HasFlag(AccountStatus.SipOffline) || one.HasFlag(AccountStatus.PaketBoxOffline))
                    return AccountStatus.SipOffline | AccountStatus.PaketBoxOffline;

            if (all.HasFlag(AccountStatus.ApiOffline) && one == AccountStatus.Online)
                return AccountStatus.SipOffline | AccountStatus.PaketBoxOffline;

            return all;
        }

        private async Task ShowConnectionOverviewModel()
        {
            await Navigate<ConnectionOverviewViewModel>();
        }

        private async Task ShowGeneralViewModel()
        {
            await Navigate<GeneralViewModel>();
        }

        private async Task ShowLogViewModel()
        {
            await Navigate<LogViewModel>();
        }

        private async Task ShowImprintViewModel()
        {
            await Navigate<AboutViewModel>();
        }

        private async Task ShowIncomingCallsConfigViewModel()
        {
            await Navigate<IncomingCallsConfigViewModel>();
        }

        /// <summary>
        /// The loading indicator is hidden on both paths. On failure the exception message appears
        /// in a warning alert.
        /// </summary>
        private async Task ShowFeedback(IAccount account)
        {
            _userDialogs.ShowLoading();
            try
            {
                await _feedbackService.SendFeedback(account);
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();
                _userDialogs.Alert(ex.Message, Translate("Warning"));
                return;
            }
            _userDialogs.HideLoading();
        }

        private async Task<bool> OnClose()
        {
            // When settings changed, Yes saves and No undoes. The page closes either way, and the
            // close result becomes the back command's result.
            if (_settingsService.Changes.Has(SettingsChanged.Any))
            {
                if (await _userDialogs.ConfirmAsync(Translate("AskSave"), Translate("Warning"), Translate("Yes"), Translate("No")))
                    await _settingsService.Save();
                else
                    _settingsService.Undo();
            }

            return await NavigationService.Close(this);
        }
    }
}
