/*
 * Starts demo mode on request and, when the demo service reports it active, requests SIP
 * permissions, initialises the background service and navigates to the root tab view model. An
 * inactive result or an error instead shows a translated connection-failure alert.
 */
using System;
using System.Reactive.Linq;
using Acr.UserDialogs;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels
{
    public class DemoModeStartViewModel : BaseNavigationViewModel
    {
        private readonly IDemoModeService _demoModeService;
        private readonly IUserDialogs _userDialogs;
        private readonly IBackgroundService _backgroundService;
        private readonly IPermissionService _permissionService;

        public ReactiveProperty<bool> IsLoading { get; private set; }
        public ReactiveCommand StartDemoModeCommand { get; private set; }

        public DemoModeStartViewModel(IDemoModeService demoModeService, IUserDialogs userDialog, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IBackgroundService backgroundService, IPermissionService permissionService) : base(logProvider, navigationService)
        {
            _demoModeService = demoModeService;
            _userDialogs = userDialog;
            _backgroundService = backgroundService;
            _permissionService = permissionService;
            // Back navigation is allowed from this page from the start.
            CanGoBack.Value = true;
            IsLoading = new ReactiveProperty<bool>(this, nameof(IsLoading));
            StartDemoModeCommand = new ReactiveCommand(StartDemoMode);
        }

        /// <summary>
        /// IsLoading is set by Prepare and cleared by Finally; when the result is active, the SIP
        /// permission request is chained and its outcome mapped to true, so the permission answer
        /// does not decide navigation.
        /// </summary>
        private void StartDemoMode()
        {
            _demoModeService.StartDemoMode()
                .Prepare(() =>
                {
                    IsLoading.Value = true;
                })
                .Finally(() =>
                {
                    IsLoading.Value = false;
                })
             .OperatorIf(
                 isActive => isActive,
                 Observable.FromAsync(() => _permissionService.RequestSipPermissions()).Select(_ => true)
             )
             .Subscribe(
                 async isActive =>
                 {
                     if (isActive)
                     {
                         // The background service is initialised before navigating, so it is ready
                         // when the root tabs appear.
                         _backgroundService.Init();
                         await Navigate<RootTabViewModel>();
                     }
                     else
                     {
                         ShowConnectionError();
                     }
                 },
                 e =>
                 {
                     // Cleared here as well as in Finally, so the loading state is off before the
                     // alert shows.
                     IsLoading.Value = false;
                     ShowConnectionError();
                 }
             )
             .DependsOn(ViewModelLifeTime);
        }

        private void ShowConnectionError()
        {
            // The alert task is not awaited, so this returns at once.
            _userDialogs.AlertAsync(Translate("LoginFailDescription"), Translate("ConnectionFail"), Translate("OK"));
        }
    }
}
