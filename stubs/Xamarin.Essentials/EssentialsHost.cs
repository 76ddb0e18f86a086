// Stand-in hook of Xamarin.Essentials: the phone's screen and system, which open links, share
// sheets and mail, and decide on permissions. The phone stand-in (stubs/Android) plugs in through
// EssentialsHost.Current; until it does, these calls wait for it.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public interface IEssentialsHost
    {
        /// <summary>
        /// Opens the link in the app that handles it; completes once it is handed over.
        /// </summary>
        Task OpenAsync(Uri uri);

        /// <summary>
        /// Shows the share sheet for the text; completes once the user has chosen or cancelled.
        /// </summary>
        Task ShareAsync(ShareTextRequest request);

        /// <summary>
        /// Opens a mail composer filled with the message; completes once it is open.
        /// </summary>
        Task ComposeEmailAsync(EmailMessage message);

        /// <summary>
        /// The status of the permission's RequiredPermissions, without asking the user.
        /// </summary>
        Task<PermissionStatus> CheckStatusAsync(Permissions.BasePlatformPermission permission);

        /// <summary>
        /// Asks the user for the permission's RequiredPermissions where needed; the resulting status.
        /// </summary>
        Task<PermissionStatus> RequestAsync(Permissions.BasePlatformPermission permission);
    }

    public static class EssentialsHost
    {
        private static readonly object HostLock = new object();
        private static TaskCompletionSource<IEssentialsHost> _current = NewPending();

        /// <summary>
        /// The phone's screen and system. Setting it runs the calls that were waiting.
        /// </summary>
        public static IEssentialsHost Current
        {
            get => _current.Task.IsCompleted ? _current.Task.Result : null;
            set
            {
                lock (HostLock)
                {
                    if (value == null)
                    {
                        if (_current.Task.IsCompleted)
                            _current = NewPending();
                        return;
                    }

                    if (!_current.TrySetResult(value))
                    {
                        _current = new TaskCompletionSource<IEssentialsHost>();
                        _current.SetResult(value);
                    }
                }
            }
        }

        /// <summary>
        /// The current host, or, while there is none, the first one plugged in.
        /// </summary>
        internal static Task<IEssentialsHost> Get() => _current.Task;

        private static TaskCompletionSource<IEssentialsHost> NewPending() =>
            new TaskCompletionSource<IEssentialsHost>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
