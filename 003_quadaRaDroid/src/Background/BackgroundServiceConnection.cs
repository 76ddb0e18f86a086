/*
 * Client side of the binding to BackgroundService. Android calls OnServiceConnected with the
 * service's binder, and the service instance is taken from it and kept.
 * ActivateBackgroundExecution and DeactivateBackgroundExecution then move that instance into or
 * out of the foreground with its default notification; if no service has been obtained yet, they
 * only log. Notification texts come from the MvvmCross text provider, which the constructor
 * resolves along with the logger, so MvvmCross must be set up before this connection is created.
 */
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross;
using MvvmCross.Localization;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Droid.Background
{
    public class BackgroundServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public bool IsBound { get; private set; }
        private BackgroundService _voipService;
        private BackgroundServiceBinder _binder;
        private readonly ILogger _logger;
        private readonly IMvxTextProvider _textProvider;

        public BackgroundServiceConnection()
        {
            _logger = Mvx.IoCProvider.Resolve<ILogger>();
            _textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>();
        }

        private string Translate(string translate)
        {
            return _textProvider.GetText(null, null, translate);
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // Any other binder type leaves IsBound false and the service reference unset, so the
            // activate and deactivate calls below only log.
            if (service is BackgroundServiceBinder)
            {
                _binder = (BackgroundServiceBinder)service;
                _voipService = _binder.GetService();
                IsBound = true;
            }
            else
            {
                _logger.Log("Got invalid Binder when connecting background service", LogLevel.Info, category: LogCategory.LifeCycle);
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            IsBound = false;
        }

        public void ActivateBackgroundExecution()
        {
            if (_voipService != null)
            {
                // firstStart is false here, so tapping the notification opens FormsActivity.
                var notification = _voipService.BuildNotification(Translate("GenericNotificationTitle"), Translate("BackgroundExecutionNotificationBody"), false);
                _voipService.StartForeground(BackgroundService.NOTIFICATION_ID_DEFAULT, notification);
                _voipService.ActivateExecution();
            }
            else
                _logger.Log("VoipService is not available when activating background execution", LogLevel.Warning, category: LogCategory.LifeCycle);
        }

        public void DeactivateBackgroundExecution()
        {
            if (_voipService != null)
            {
                _voipService.DeactivateExecution();
                // Passing true also removes the foreground notification.
                _voipService.StopForeground(true);
            }
            else
                _logger.Log("VoipService is not available when deactivating background execution", LogLevel.Debug, category: LogCategory.LifeCycle);
        }
    }
}
