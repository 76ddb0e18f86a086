// Stand-in for Xamarin.Essentials' Permissions. Each platform permission names the Android
// permissions it needs; the phone (EssentialsHost) decides on them and asks the user.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>
            /// The Android permissions this one needs, and whether the user must grant each at run
            /// time.
            /// </summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new (string androidPermission, bool isRuntime)[0];

            public override async Task<PermissionStatus> CheckStatusAsync() =>
                await (await EssentialsHost.Get()).CheckStatusAsync(this);

            public override async Task<PermissionStatus> RequestAsync() =>
                await (await EssentialsHost.Get()).RequestAsync(this);
        }

        public class Microphone : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.RECORD_AUDIO", true) };
        }
    }
}
