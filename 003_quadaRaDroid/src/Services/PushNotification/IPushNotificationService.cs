/*
 * Extends the shared push notification contract with Android handling of incoming Firebase
 * messages and token updates; the token parameter defaults to null.
 */
using Firebase.Messaging;
using quadaRa.Core.Services.PushNotification;
using System.Threading.Tasks;

namespace quadaRa.Droid.Services.PushNotification
{
    public interface IPushNotificationService : IBasePushNotificationService
    {
        Task OnMessageReceived(RemoteMessage message);

        void UpdateToken(string token = null);
    }
}
