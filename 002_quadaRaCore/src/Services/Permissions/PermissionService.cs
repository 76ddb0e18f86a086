/*
 * Requests runtime permissions in two groups: basic (file system and notifications) and SIP
 * (microphone and receive-boot-completed). Each group starts its two check-then-request helpers
 * together on the main thread and returns an array that pairs each PermissionType with whether it
 * counts as allowed. Each helper checks first and asks the user only when the status isn't
 * Granted. A final status of Granted or Restricted counts as allowed, anything else as refused.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Localization;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Permissions
{
    public class PermissionService : IPermissionService
    {
        private readonly ILogger _logger;
        private readonly IMainThreadRunner _mainThreadRunner;
        private readonly IBasicPermissions _basicPermissions;
        private readonly INotificationPermission _notificationPermission;
        private readonly IReceiveBootCompletedPermission _receiveBootCompletedPermission;
        private readonly IMicrophonePermission _microphonePermission;
        private IMvxTextProvider _textProvider;
        private IUserDialogs _userDialogs;

        public PermissionService(ILogger logger, IMainThreadRunner mainThreadRunner, IBasicPermissions basicPermissions, INotificationPermission notificationPermission, IReceiveBootCompletedPermission receiveBootCompletedPermission, IMicrophonePermission microphonePermission)
        {
            _logger = logger;
            _mainThreadRunner = mainThreadRunner;
            _basicPermissions = basicPermissions;
            _notificationPermission = notificationPermission;
            _receiveBootCompletedPermission = receiveBootCompletedPermission;
            _microphonePermission = microphonePermission;
        }

        /// <summary>
        /// The text provider and dialogs are resolved from the MvvmCross container on first access
        /// and cached, not injected through the constructor.
        /// </summary>
        private IMvxTextProvider TextProvider => _textProvider ?? (_textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>());
        private IUserDialogs UserDialogs => _userDialogs ?? (_userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>());

        public async Task<(PermissionType permission, bool isAllowed)[]> RequestBasicPermissions()
        {
            _logger.Log("Requesting basic permissions...", LogLevel.Info);

            // Task.WhenAll keeps argument order, so index 0 is FileSystem and index 1 is
            // Notification; if a helper faults, t.Result throws and the whole array task faults.
            return await _mainThreadRunner.InvokeOnMainThreadAsync(() => Task.WhenAll(
                CheckAndRequestBasicPermissions().ContinueWith(t => (PermissionType.FileSystem, t.Result)),
                CheckAndRequestNotificationPermission().ContinueWith(t => (PermissionType.Notification, t.Result))));
        }

        public async Task<(PermissionType permission, bool isAllowed)[]> RequestSipPermissions()
        {
            _logger.Log("Requesting SIP permissions...", LogLevel.Info);

            // Index 0 is Microphone and index 1 is ReceiveBootCompleted, by the same argument
            // order.
            return await _mainThreadRunner.InvokeOnMainThreadAsync(() => Task.WhenAll(
                CheckAndRequestMicrophonePermission().ContinueWith(t => (PermissionType.Microphone, t.Result)),
                CheckAndRequestReceiveBootCompletedPermission().ContinueWith(t => (PermissionType.ReceiveBootCompleted, t.Result))));
        }

        private async Task<bool> CheckAndRequestBasicPermissions()
        {
            _logger.Log("Requesting basic permissions...", LogLevel.Info);
            var status = await _basicPermissions.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                // A NullReferenceException from the request is logged and swallowed, leaving the
                // checked status in place: a checked Denied then returns false, a checked
                // Restricted returns true.
                try
                {
                    status = await _basicPermissions.RequestAsync();
                }
                catch (NullReferenceException e)
                {
                    _logger.LogException(e);
                }
            }
            _logger.Log($"Basic permissions result: {status}", LogLevel.Info);
            // Restricted counts as allowed, just as Granted does.
            return status == PermissionStatus.Granted || status == PermissionStatus.Restricted;
        }

        private async Task<bool> CheckAndRequestNotificationPermission()
        {
            _logger.Log("Requesting notification permissions...", LogLevel.Info);

            var status = await _notificationPermission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await _notificationPermission.RequestAsync();
            }
            _logger.Log($"Notification permissions result: {status}", LogLevel.Info);
            return status == PermissionStatus.Granted || status == PermissionStatus.Restricted;
        }

        private async Task<bool> CheckAndRequestMicrophonePermission()
        {
            _logger.Log("Requesting microphone permissions...", LogLevel.Info);

            var status = await _microphonePermission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await _microphonePermission.RequestAsync();
            }
            _logger.Log($"Microphone permissions result: {status}", LogLevel.Info);
            return status == PermissionStatus.Granted || status == PermissionStatus.Restricted;
        }
        
        private async Task<bool> CheckAndRequestReceiveBootCompletedPermission()
        {
            _logger.Log("Requesting ReceiveBootCompleted permissions...", LogLevel.Info);

            var status = await _receiveBootCompletedPermission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await _receiveBootCompletedPermission.RequestAsync();
                // Only an explicit Denied after asking is logged as an error; other non-granted
                // results are just returned as refused.
                if (status == PermissionStatus.Denied)
                {
                    _logger.Log($"User denied notifications for application! Won't run in background...", LogLevel.Error);
                }
            }
            
            // User can deny the permission, especiall on older devices. It just won't run in the background then...
            // LineageOS 14 (Android 7.1.2)
            // https://github.com/MvvmCross/MvvmCross/blob/664fc065c7993c2d63ac6439bf3ad7e48f8889ff/MvvmCross/Platforms/Android/Views/MvxAppCompatActivity.cs#L237
            

            _logger.Log($"ReceiveBootCompleted permission result: {status}", LogLevel.Info);
            // A refusal here only yields false for ReceiveBootCompleted and doesn't stop the SIP
            // group from completing.
            return status == PermissionStatus.Granted || status == PermissionStatus.Restricted;
        }
    }
}
