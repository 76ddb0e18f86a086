// Stand-in for Acr.UserDialogs' IUserDialogs: the dialog calls quadaRa makes, in their call forms.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// This stub declares only these calls. The library's IUserDialogs has more, such as prompts,
    /// logins and date pickers.
    /// </summary>
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);

        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? ct = null, params string[] buttons);

        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
    }
}
