// Stand-in hook of Acr.UserDialogs: the screen that shows the dialogs and takes the user's answers.
// On a phone this is the top activity; here the phone stand-in (stubs/Android) plugs in through
// UserDialogs.Host.
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Shows each dialog and completes its task with the user's answer. A cancelled token means the
    /// app took the dialog away (disposed it, or a toast's Duration ran out): the screen removes it
    /// and the task may complete with any value.
    /// </summary>
    public interface IUserDialogsHost
    {
        /// <summary>
        /// Shows the toast until the token is cancelled; true if the user tapped its Action.
        /// </summary>
        Task<bool> ShowToast(ToastConfig config, CancellationToken dismissed);

        /// <summary>
        /// Completes when the user has pressed OkText.
        /// </summary>
        Task ShowAlert(AlertConfig config, CancellationToken dismissed);

        /// <summary>
        /// True for OkText, false for CancelText.
        /// </summary>
        Task<bool> ShowConfirm(ConfirmConfig config, CancellationToken dismissed);

        /// <summary>
        /// The text of the button chosen: one of buttons, destructive or cancel.
        /// </summary>
        Task<string> ShowActionSheet(string title, string cancel, string destructive, string[] buttons, CancellationToken dismissed);

        void ShowLoading(string title, MaskType? maskType);
        void HideLoading();
    }
}
