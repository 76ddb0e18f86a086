/*
 * Answers every check and request for the notification permission with Granted at once, without
 * asking the user or the system.
 */
namespace quadaRa.Droid.Services.Permissions
{
    using System.Threading.Tasks;
    using quadaRa.Core.Services.Permissions;
    using Xamarin.Essentials;

    public class NotificationPermission : INotificationPermission
    {
        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<PermissionStatus> RequestAsync()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
