// Stand-in for Acr.UserDialogs' UserDialogs entry point. Every dialog goes to the screen plugged in
// as Host and is answered there; while no screen is plugged in, dialogs wait for one.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        private static readonly object HostLock = new object();
        private static TaskCompletionSource<IUserDialogsHost> _host = NewPendingHost();

        public static IUserDialogs Instance { get; set; } = new HostedUserDialogs();

        /// <summary>
        /// Returns the platform's current top activity; kept for the screen that shows the dialogs.
        /// </summary>
        public static Func<object> TopActivity { get; private set; }

        /// <summary>
        /// The screen that shows the dialogs. Setting it shows the dialogs that were waiting.
        /// </summary>
        public static IUserDialogsHost Host
        {
            get => _host.Task.IsCompleted ? _host.Task.Result : null;
            set
            {
                lock (HostLock)
                {
                    if (value == null)
                    {
                        if (_host.Task.IsCompleted)
                            _host = NewPendingHost();
                        return;
                    }

                    if (!_host.TrySetResult(value))
                    {
                        _host = new TaskCompletionSource<IUserDialogsHost>();
                        _host.SetResult(value);
                    }
                }
            }
        }

        public static void Init(Func<object> topActivity)
        {
            TopActivity = topActivity;
        }

        /// <summary>
        /// The current screen, or, while there is none, the first one plugged in.
        /// </summary>
        internal static Task<IUserDialogsHost> GetHost() => _host.Task;

        private static TaskCompletionSource<IUserDialogsHost> NewPendingHost() =>
            new TaskCompletionSource<IUserDialogsHost>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
