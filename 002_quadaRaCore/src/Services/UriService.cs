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
        /// launcher faults the task.
        /// </summary>
        public async Task Open(Uri uri)
        {
            var tskcs = new TaskCompletionSource<bool>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Launcher.OpenAsync(uri);
                    tskcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tskcs.SetException(ex);
                }
            });

            await tskcs.Task;
        }
    }
}
