/*
 * Sets the clipboard text on the main thread through Xamarin.Essentials, and lets the caller await
 * the outcome from any thread.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using quadaRa.Core.Utils;
using Xamarin.Essentials;

namespace quadaRa.Core.Services
{
    public class ClipboardService : IClipboardService
    {
        public async Task SetText(string text)
        {
            // Carries the main-thread outcome back: SetResult ends the caller's await, and
            // SetException makes that await throw the same exception.
            var completionSource = new TaskCompletionSource<Unit>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Clipboard.SetTextAsync(text);
                    completionSource.SetResult(Unit.Default);
                }
                catch (Exception e)
                {
                    completionSource.SetException(e);
                }
            });
            await completionSource.Task;
        }
    }
}
