/*
 * Implements ITrackingPermission without asking the platform: both check and request complete at
 * once with Denied.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Permissions
{
    public class AlwaysDeniedTrackingPermission : ITrackingPermission
    {
        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Task.FromResult(PermissionStatus.Denied);
        }

        public Task<PermissionStatus> RequestAsync()
        {
            return Task.FromResult(PermissionStatus.Denied);
        }
    }
}
