/*
 * Backs the password reset screen. Prepare receives an optional email and a domain, and
 * ResetPasswordCommand sends both to the common API, wrapping the domain in an Account with its
 * other two values null. The result is shown as an alert. Success closes the screen, while an
 * error keeps it open so the user can retry. IsLoading goes true when the command starts and is
 * cleared by each alert path.
 */
using System;
using System.Reactive.Linq;
using Acr.UserDialogs;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels
{
    public class ForgotPasswordViewModel : BaseNavigationViewModel, IMvxViewModel<(string Email, string Domain)>
    {
        private readonly ISettingsService _settingsService;
        private readonly IVersionService _versionService;
        private readonly ILogger _logger;
        private readonly IUserDialogs _userDialogs;
        private readonly ICommonApi _commonApi;
        private bool _isLoading;
        /// <summary>
        /// This is set only in Prepare. If it is null or empty, every reset attempt ends in the
        /// error alert.
        /// </summary>
        private string _domain;

        public ReactiveCommand ResetPasswordCommand { get; set; }

        public ReactiveProperty<string> Email { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public ForgotPasswordViewModel(
            ISettingsService settingsService,
            IVersionService versionService,
            ILogger logger, IUserDialogs userDialogs, ICommonApi commonApi, IMvxLogProvider logProvider,
            MvvmCross.Navigation.IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _logger = logger;
            _versionService = versionService;
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _commonApi = commonApi;
            ResetPasswordCommand = new ReactiveCommand(TriggerPasswordForgottenEmail);
            // Starting from an empty string means an untouched field fails validation rather than
            // sending null.
            Email = new ReactiveProperty<string>(this, nameof(Email), string.Empty);
            CanGoBack.Value = true;
        }

        public void Prepare((string Email, string Domain) parameters)
        {
            Prepare();
            // A null email keeps the current value rather than overwriting it.
            if (parameters.Email != null)
                Email.Value = parameters.Email;
            _domain = parameters.Domain;
        }

        private void TriggerPasswordForgottenEmail()
        {
            // This is set before validation because ShowError clears it on both the early-return
            // path and the API path.
            IsLoading = true;

            // If either value is missing, the API is never called.
            if (string.IsNullOrEmpty(Email.Value) || string.IsNullOrEmpty(_domain))
            {
                ShowError();
                return;
            }

            // The subscription is tied to ViewModelVisibility through DependsOn.
            _commonApi.ResetPassword(Email.Value, new Account(_domain, null, null))
                .Subscribe(response =>
                {
                    // Only a present true value counts as success. A missing value or false shows
                    // the error alert.
                    if (response.HasValue && response.Value)
                        ShowSuccess();
                    else
                        ShowError();
                }, e =>
                {
                    // A failing observable is handled the same way as a false response.
                    ShowError();
                }).DependsOn(ViewModelVisibility);
        }

        /// <summary>
        /// This is async void, so callers don't wait for it. The screen closes only after the user
        /// dismisses the alert.
        /// </summary>
        private async void ShowSuccess()
        {
            IsLoading = false;
            await _userDialogs.AlertAsync(Translate("ForgotPasswordSuccessDescription"),
                Translate("ForgotPasswordSuccessTitle"), Translate("OK"));
            await NavigationService.Close(this);
        }

        private async void ShowError()
        {
            IsLoading = false;
            await _userDialogs.AlertAsync(Translate("ForgotPasswordErrorDescription"),
                Translate("ForgotPasswordErrorTitle"),
                Translate("OK"));
        }
    }
}
