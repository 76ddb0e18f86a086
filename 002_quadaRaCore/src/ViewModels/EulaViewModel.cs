/*
 * Shows the license text and records the user's acceptance of it. The constructor picks one of two
 * translation keys from whether onboarding has already been viewed, and EulaHtml translates that
 * key on first read. Pressing Okay saves the acceptance together with the current app version,
 * then moves to the root tabs or, on a first run, into gateway search in onboarding mode. Basic
 * permissions are requested once the view has appeared.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using quadaRa.Core.Models.Config;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.ViewModels.AccountManagement;

namespace quadaRa.Core.ViewModels
{
    public class EulaViewModel : BaseNavigationViewModel
    {
        private readonly ISettingsService _settingsService;
        private readonly IVersionService _versionService;
        private readonly ILogger _logger;
        private readonly IUriService _uriService;
        private readonly IPermissionService _permissionService;
        private string _eulaHtml;
        private readonly string _eulaHtmlVersion;

        private GeneralSettings GeneralSettings => _settingsService.CurrentSettings.CurrentGeneralSettings;

        public bool IsEulaAccepted
        {
            get => GeneralSettings.HasAcceptedEula;
            // Any assignment, including false, also stamps the current version and saves all
            // settings at once.
            set
            {
                GeneralSettings.HasAcceptedEula = value;
                GeneralSettings.LastInstalledVersion = _versionService.GetCurrentVersion();
                _settingsService.Save();
            }
        }

        public MvxAsyncCommand OkayCommand { get; }

        /// <summary>
        /// The key is fixed in the constructor, so the text stays the same for this instance even
        /// if the onboarding flag changes later.
        /// </summary>
        public string EulaHtml => _eulaHtml ??= Translate(_eulaHtmlVersion);

        public EulaViewModel(
            ISettingsService settingsService, IVersionService versionService, ILogger logger,
            IUriService uriService, IMvxLogProvider logProvider, MvvmCross.Navigation.IMvxNavigationService navigationService,
            IPermissionService permissionService) : base(logProvider, navigationService)
        {
            _logger = logger;
            _versionService = versionService;
            _settingsService = settingsService;
            _uriService = uriService;
            _permissionService = permissionService;
            OkayCommand = new MvxAsyncCommand(OnOkay);

            _eulaHtmlVersion = GeneralSettings.HasViewedOnBoarding ? "EULA_HTML" : "EULA_ONBOARDING_HTML";
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Reading EulaHtml here forces the translation no later than the first appearance.
            _logger.Log("showing " + EulaHtml, LogLevel.Info);
        }

        private async Task OnOkay()
        {
            // Acceptance is saved before navigating, so it is stored even if navigation fails.
            IsEulaAccepted = true;

            // The flag is read again at tap time, so a change made after construction can send the
            // user to a different screen than the text suggested.
            if (GeneralSettings.HasViewedOnBoarding)
                await Navigate<RootTabViewModel>();
            else
                await Navigate<GatewaySearchViewModel, AccountContainer>(
                    new AccountContainer { ActionType = AccountAction.Onboarding });
        }

        public void OpenUri(System.Uri link)
        {
            _uriService.Open(link);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _permissionService.RequestBasicPermissions();
        }
    }
}
