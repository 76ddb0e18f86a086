/*
 * Receives Firebase Cloud Messaging callbacks and hands them to app services resolved from the
 * MvvmCross container. Since Android can start this service without the app's UI, each callback
 * first ensures the MvvmCross setup singleton exists and is initialized before resolving anything.
 * Incoming messages go to IPushNotificationService and refreshed tokens to
 * FcmPushNotificationInfoService, with exceptions logged through an ILogger that may be absent.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using MvvmCross;
using MvvmCross.Platforms.Android.Core;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Droid.Services.PushNotification;

namespace quadaRa.Droid.NotificationHandling
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        private IPushNotificationService PushNotificationService => Mvx.IoCProvider.Resolve<IPushNotificationService>();
        private FcmPushNotificationInfoService PushNotificationInfoService => Mvx.IoCProvider.Resolve<FcmPushNotificationInfoService>();
        private ILogger Logger => MvxUtils.ResolveOrDefault<ILogger>();

        // Holds the most recently constructed instance and stays null until Android creates the
        // service.
        public static MyFirebaseMessagingService Instance { get; private set; }

        public MyFirebaseMessagingService()
        {
            Instance = this;
        }

        // Nothing awaits an async void method, so the try block must catch failures from the
        // awaited call as well.
        public async override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                base.OnMessageReceived(message);

                var ctx = ApplicationContext;
                var setup = MvxAndroidSetupSingleton.EnsureSingletonAvailable(ctx);
                setup.EnsureInitialized();

                await PushNotificationService.OnMessageReceived(message);
            }
            catch (System.Exception ex)
            {
                Logger?.LogException(ex, category: LogCategory.PushNotification);
            }
        }

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            SendRegistrationToServer(token);
            this.Logger?.Log("Firebase refreshed Token", LogLevel.Info, nameof(OnNewToken), category: LogCategory.PushNotification);
        }

        private void SendRegistrationToServer(string token)
        {
            try
            {
                var ctx = ApplicationContext;
                var setup = MvxAndroidSetupSingleton.EnsureSingletonAvailable(ctx);
                setup.EnsureInitialized();

                PushNotificationInfoService.SetPushNotificationKey(token);
            }
            catch (System.Exception ex)
            {
                Logger?.LogException(ex, nameof(SendRegistrationToServer));
            }
        }
    }
}
