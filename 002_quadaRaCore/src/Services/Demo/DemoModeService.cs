/*
 * Moves the app into and out of a demo account and requests demo door calls. StartDemoMode fetches
 * demo credentials and verifies them against a fixed domain. It then deactivates and logs out
 * every non-demo account and adds, activates and logs in the demo account. StopDemoMode removes
 * the demo account and reactivates the others. The observable-returning methods log failures and
 * emit false instead of an error.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.IoC;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using Xamarin.Forms.Internals;

namespace quadaRa.Core.Services.Demo
{
    public class DemoModeService : IDemoModeService
    {
        private readonly ISettingsService _settingsService;
        private readonly IAccountManager _accountManager;
        private readonly ICommonApi _commonApi;
        private readonly IDoorCallApiService _doorCallApi;
        private readonly ILogger _logger;
        private readonly IGalreRo _galreRo;

        public DemoModeService(ISettingsService settingsService, IAccountManager accountManager, ICommonApi commonApi,
            IDoorCallApiService doorCallApi, ILogger logger, IGalreRo galreRo)
        {
            _settingsService = settingsService;
            _accountManager = accountManager;
            _commonApi = commonApi;
            _doorCallApi = doorCallApi;
            _logger = logger;
            _galreRo = galreRo;
        }

        public IObservable<bool> StartDemoMode()
        {
            // A new GUID string goes with each demo login request; Item2 and Item3 of the reply go
            // to Verify, Item3 converted to a SecureString.
            return _commonApi.RequestDemoModeLogin(Guid.NewGuid().ToString())
                .SelectMany(x => _galreRo.Verify("demo-gateway.example", x.Item2, x.Item3.AsSecureString()))
                .Do(_ => _accountManager.Accounts.Where(b => !b.IsDemoAccount)
                    .ForEach(c =>
                    {
                        _accountManager.DeactivateAccount(c);
                        _galreRo.Logout(c);
                    }))
                .Do(demoAccount =>
                {
                    _accountManager.AddAccount(demoAccount);
                    _accountManager.ActivateAccount(demoAccount);
                    // Marks onboarding as viewed and saves settings before the demo login starts.
                    _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = true;
                    _settingsService.Save();
                })
                .SelectMany(demoAccount => _galreRo.Login(demoAccount).Select(_ => true))
                .LogError(_logger)
                .Catch<bool, Exception>(tx => Observable.Return(false));
        }

        public void StopDemoMode()
        {
            var anttMobilDemoUser =
                _accountManager.Accounts.FirstOrDefault(x => x.IsDemoAccount);
            // ToList takes a snapshot of the other accounts before the demo account is removed
            // from the manager.
            var otherAccounts = _accountManager.Accounts
                .Where(x => !x.IsDemoAccount)
                .ToList();

            _accountManager.DeactivateAccount(anttMobilDemoUser);
            _accountManager.RemoveAccount(anttMobilDemoUser);
            _galreRo.Logout(anttMobilDemoUser);

            if (otherAccounts.Any())
            {
                otherAccounts.ForEach(account =>
                {
                    _accountManager.ActivateAccount(account);
                    // Each login is started without waiting for it; errors go to LogError with a
                    // null logger, and Retry gets Constants.InitialConnectionTimeout.
                    _galreRo.Login(account)
                        .LogError((ILogger) null)
                        .Retry(Constants.InitialConnectionTimeout)
                        .FireAndForget();
                });
            }
            else
            {
                // With no other account left, onboarding is flagged as not viewed and the settings
                // are saved.
                _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = false;
                _settingsService.Save();
            }
        }

        public IObservable<bool> RequestDemoCall(int timeInSeconds)
        {
            // A successful request maps to true; any error is logged and becomes false.
            return _doorCallApi.RequestDemoModeCall(timeInSeconds, "demo-gateway.example")
                .Select(_ => true)
                .LogError(_logger)
                .Catch<bool, Exception>(tx => Observable.Return(false));
        }
    }
}
