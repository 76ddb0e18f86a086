/*
 * Passes microphone permission checks and requests straight to Xamarin.Essentials Permissions,
 * behind IMicrophonePermission so callers depend on the interface.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Permissions
{
    using Permissions = Xamarin.Essentials.Permissions;

    public class MicrophonePermission : IMicrophonePermission
    {
        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Permissions.CheckStatusAsync<Permissions.Microphone>();
        }

        public Task<PermissionStatus> RequestAsync()
        {
            return Permissions.RequestAsync<Permissions.Microphone>();
        }
    }
}
