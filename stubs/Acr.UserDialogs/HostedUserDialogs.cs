// Stand-in for Acr.UserDialogs' platform implementation of IUserDialogs: hands each dialog to
// UserDialogs.Host and turns the answer into the call's result.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class HostedUserDialogs : IUserDialogs
    {
        private CancellationTokenSource _loading;

        public IDisposable Toast(ToastConfig config)
        {
            var dismiss = new CancellationTokenSource();
            dismiss.CancelAfter(config.Duration);
            Show(async token =>
            {
                var host = await WaitForHost(token);
                if (await host.ShowToast(config, token) && !token.IsCancellationRequested)
                    config.Action?.Action?.Invoke();
            }, dismiss);
            return new Dismisser(dismiss);
        }

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" });

        public IDisposable Alert(AlertConfig config)
        {
            var dismiss = new CancellationTokenSource();
            Show(async token =>
            {
                var host = await WaitForHost(token);
                await host.ShowAlert(config, token);
                if (!token.IsCancellationRequested)
                    config.OnAction?.Invoke();
            }, dismiss);
            return new Dismisser(dismiss);
        }

        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var token = cancelToken ?? CancellationToken.None;
            var host = await WaitForHost(token);
            await host.ShowAlert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" }, token);
            token.ThrowIfCancellationRequested();
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dismiss = new CancellationTokenSource();
            Show(async token =>
            {
                var host = await WaitForHost(token);
                var ok = await host.ShowConfirm(config, token);
                if (!token.IsCancellationRequested)
                    config.OnAction?.Invoke(ok);
            }, dismiss);
            return new Dismisser(dismiss);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? "Ok",
                CancelText = cancelText ?? "Cancel"
            }, cancelToken);

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var token = cancelToken ?? CancellationToken.None;
            var host = await WaitForHost(token);
            var ok = await host.ShowConfirm(config, token);
            token.ThrowIfCancellationRequested();
            config.OnAction?.Invoke(ok);
            return ok;
        }

        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? ct = null, params string[] buttons)
        {
            var token = ct ?? CancellationToken.None;
            var host = await WaitForHost(token);
            var chosen = await host.ShowActionSheet(title, cancel, destructive, buttons ?? Array.Empty<string>(), token);
            token.ThrowIfCancellationRequested();
            return chosen;
        }

        /// <summary>
        /// Shown as soon as a screen is plugged in; a HideLoading before then cancels it.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            var loading = new CancellationTokenSource();
            Interlocked.Exchange(ref _loading, loading)?.Cancel();
            UserDialogs.GetHost().ContinueWith(t =>
            {
                if (!loading.IsCancellationRequested)
                    t.Result.ShowLoading(title, maskType);
            }, TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
        }

        public void HideLoading()
        {
            Interlocked.Exchange(ref _loading, null)?.Cancel();
            UserDialogs.Host?.HideLoading();
        }

        /// <summary>
        /// In this stub, every dialog waits with no time limit until a screen is set as
        /// UserDialogs.Host, or until its token is cancelled. Acr.UserDialogs has no such host: it
        /// shows dialogs on the current top activity.
        /// </summary>
        private static async Task<IUserDialogsHost> WaitForHost(CancellationToken token)
        {
            var host = UserDialogs.GetHost();
            await Task.WhenAny(host, Task.Delay(Timeout.Infinite, token));
            token.ThrowIfCancellationRequested();
            return await host;
        }

        /// <summary>
        /// Runs a dialog that the caller does not await; a dismissed dialog ends quietly.
        /// </summary>
        private static void Show(Func<CancellationToken, Task> dialog, CancellationTokenSource dismiss)
        {
            dialog(dismiss.Token).ContinueWith(t => dismiss.Dispose());
        }

        private sealed class Dismisser : IDisposable
        {
            private CancellationTokenSource _dismiss;

            public Dismisser(CancellationTokenSource dismiss)
            {
                _dismiss = dismiss;
            }

            public void Dispose()
            {
                try
                {
                    Interlocked.Exchange(ref _dismiss, null)?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
