/*
 * Declares checking and requesting a single permission, each returning a Xamarin.Essentials
 * PermissionStatus asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Permissions
{
    public interface IPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
