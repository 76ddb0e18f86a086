using System;
using System.Threading.Tasks;
using quadaRa.Core.Utils;
using Xamarin.Essentials;

namespace quadaRa.Core.Services
{
    public class UriService : IUriService
    {
        /// <summary>
        /// Opens the link on the main thread and completes once the launcher returns; a throwing
        /// launcher leaves the task pending.
        /// </summary>
        public async Task Open(Uri uri)
        {
            var tskcs = new TaskCompletionSource<bool>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Launcher.OpenAsync(uri);
                tskcs.SetResult(true);
            });

            await tskcs.Task;
        }
    }
}
