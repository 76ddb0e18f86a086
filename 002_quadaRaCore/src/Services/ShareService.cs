/*
 * Opens the platform share sheet with a title and text on the main thread, and lets the caller
 * await until the share request returns.
 */
using System;
using System.Threading.Tasks;
using quadaRa.Core.Utils;
using Xamarin.Essentials;

namespace quadaRa.Core.Services
{
    public class ShareService : IShareService
    {
        public async Task Share(ShareTextRequest shareTextRequest)
        {
            // The bool value has no meaning; the completion source only signals that RequestAsync
            // has finished.
            var completionSource = new TaskCompletionSource<bool>();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Xamarin.Essentials.Share.RequestAsync(
                    new Xamarin.Essentials.ShareTextRequest(shareTextRequest.Text, shareTextRequest.Title)
                );
                
                completionSource.SetResult(true);
            });

            await completionSource.Task;
        }
    }
}
