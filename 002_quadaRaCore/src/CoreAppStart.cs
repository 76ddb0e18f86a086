/*
 * Runs the app's first navigation once the container is ready. StartAsync logs version and device
 * details, reads the saved settings and the account list, and clears the onboarding flag when
 * there are no accounts. It then opens the main tabs, or the EULA page when setup is not complete
 * or the installed version has changed, and initialises the background service after that. Start
 * is the synchronous entry point; it starts StartAsync without waiting and only logs failures.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.ViewModels;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Log = Xamarin.Forms.Internals.Log;

namespace quadaRa.Core
{
    public class CoreAppStart : IMvxAppStart
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ISettingsService _settingsService;
        private readonly IVersionService _versionService;
        private readonly IPermissionService _permissionService;
        private readonly IBackgroundService _backgroundService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IGalreRo _galrero;
        private readonly ILogger _logger;
        private readonly IAccountManager _accountManager;

        /// <summary>
        /// MvvmCross fills these parameters from the IoC container when it builds the app start
        /// registered in CoreApp.Initialize.
        /// </summary>
        public CoreAppStart(
            IMvxNavigationService navigationService, 
            ISettingsService settingsService,
            IVersionService versionService,
            IPermissionService permissionService,
            IBackgroundService backgroundService,
            IDeviceInfoService deviceInfoService,
            IGalreRo galrero,
            ILogger logger,
            IAccountManager accountManager)
        {
            _settingsService = settingsService;
            _navigationService = navigationService;
            _versionService = versionService;
            _permissionService = permissionService;
            _backgroundService = backgroundService;
            _deviceInfoService = deviceInfoService;
            _galrero = galrero;
            _logger = logger;
            _accountManager = accountManager;
        }

        public bool IsStarted { get; private set; }

        public async Task StartAsync(object hint = null)
        {
            // IsStarted is set before the first await, so a second call made while the first is
            // still running returns at once.
            if (IsStarted)
                return;
            IsStarted = true;

            // print system info
            _logger.Log("------------App Start-------------", LogLevel.Info);
            _logger.Log($"my meltenex {_versionService.GetCurrentVersion().StoreVersion} ({_versionService.GetCurrentVersion().BuildVersion})", LogLevel.Info);
            _logger.Log($"{_deviceInfoService.DeviceName}: {_deviceInfoService.DeviceManufacturer} {_deviceInfoService.DeviceModel} ({_deviceInfoService.DevicePlatform} {_deviceInfoService.VersionString})", LogLevel.Info);
            _logger.Log("----------------------------------", LogLevel.Info);

            var settings = _settingsService.CurrentSettings;
            // Any one of three missing steps counts as a first start: EULA not accepted,
            // onboarding not viewed, or no account.
            var firstStart = !settings.CurrentGeneralSettings.HasAcceptedEula
                             || !settings.CurrentGeneralSettings.HasViewedOnBoarding
                             || !_accountManager.Accounts.Any();

            if (_accountManager.Accounts.Any() == false)
            {
                // if there is no account, show on boarding cards
                _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = false;
                // Saving straight away keeps the cleared flag even if navigation below fails.
                _settingsService.Save();
            }

            // For example, EULA accepted, onboarding seen, one account and a stored version equal
            // to the current one opens RootTab. A null LastInstalledVersion makes the
            // null-conditional yield null, object.Equals returns false, and the EULA page opens.
            if (!firstStart && object.Equals(_settingsService.CurrentSettings.CurrentGeneralSettings.LastInstalledVersion?.GetVersion(), _versionService.GetCurrentVersion().GetVersion()))
            {
                await _navigationService.Navigate<RootTabViewModel>();
            }
            else
            {
                await _navigationService.Navigate<EulaViewModel>();
            }

            // Runs only after navigation has finished; if navigation throws, this line is not
            // reached.
            _backgroundService.Init();
        }

        public void ResetStart()
        {
        }

        public void Start(object hint = null)
        {
            try
            {
                // Does not block the calling thread while the start runs. Any exception, wrapped in an
                // AggregateException, is logged and not rethrown, so the app keeps running without
                // a first page.
                StartAsync(hint).ContinueWith(t => LogError(t.Exception.ToLongMessage()), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                // StartAsync is async, so its own failures end up in the task; this catch covers
                // exceptions thrown while setting up the call or the continuation.
                LogError(ex.ToLongMessage());
            }
        }

        /// <summary>
        /// Falls back to the Xamarin.Forms log as a warning when no ILogger resolves; both calls in
        /// this class pass no tag, so the tag used is "ERROR".
        /// </summary>
        private void LogError(string err, string tag = null)
        {
            if (Mvx.IoCProvider.TryResolve<ILogger>(out var logger))
                logger.Log(err, LogLevel.Error);
            else
                Log.Warning(tag ?? "ERROR", err);
        }
    }
}
