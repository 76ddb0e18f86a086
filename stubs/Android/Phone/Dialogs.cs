// The phone stand-in's system windows (no Android counterpart): the dialogs, toasts and loading
// indicator that Acr.UserDialogs shows, the pickers' choice dialogs, the share sheet, links and mail
// handed to other apps, the permission prompts (Xamarin.Essentials) and the notification shade.
// Dialogs wait for the user's answer (the phone's "answer" command).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Xamarin.Essentials;

namespace Phone
{
    /// <summary>
    /// A window over the app: its text and the buttons that answer it.
    /// </summary>
    sealed class Dialog
    {
        public string Text;
        public string[] Buttons;
        public string Cancel;
        public Action<string> Answer;

        public override string ToString() => Text + string.Concat(Buttons.Select(b => " <" + b + ">"));
    }

    sealed class Dialogs : IUserDialogsHost, IEssentialsHost
    {
        readonly List<Dialog> _open = new List<Dialog>();
        readonly HashSet<string> _granted = new HashSet<string>();
        readonly HashSet<string> _declared;
        string _loading;

        public Dialogs()
        {
            var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            _declared = File.Exists(manifest)
                ? XDocument.Load(manifest).Root.Elements("uses-permission").Select(p => (string)p.Attribute(android + "name")).ToHashSet()
                : new HashSet<string>();
            var notifications = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            notifications.NotificationPosted += (s, n) => Screen.Event($"notification {n.Id}: {Notifications.Describe(n.Notification)}");
            UserDialogs.Host = this;
            EssentialsHost.Current = this;
        }

        /// <summary>The open dialogs, the newest last, and the toasts and loading indicator.</summary>
        public IEnumerable<Dialog> Open
        {
            get { lock (_open) return _open.ToList(); }
        }

        public string Loading => _loading;

        /// <summary>
        /// Shows a dialog until it is answered or the app takes it away; completes with the answer.
        /// </summary>
        public Task<string> Show(string text, string[] buttons, string cancel, CancellationToken dismissed)
        {
            var answered = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = new Dialog { Text = text, Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray(), Cancel = cancel };
            dialog.Answer = answer =>
            {
                lock (_open) _open.Remove(dialog);
                answered.TrySetResult(answer);
            };
            lock (_open) _open.Add(dialog);
            dismissed.Register(() => dialog.Answer(null));
            return answered.Task;
        }

        public async Task<bool> ShowToast(ToastConfig config, CancellationToken dismissed)
        {
            var action = config.Action?.Text;
            return await Show("toast: " + config.Message, action == null ? new string[0] : new[] { action }, null, dismissed) == action && action != null;
        }

        public Task ShowAlert(AlertConfig config, CancellationToken dismissed) =>
            Show(Join("alert", config.Title, config.Message), new[] { config.OkText }, config.OkText, dismissed);

        public async Task<bool> ShowConfirm(ConfirmConfig config, CancellationToken dismissed) =>
            await Show(Join("confirm", config.Title, config.Message), new[] { config.OkText, config.CancelText }, config.CancelText, dismissed) == config.OkText;

        public async Task<string> ShowActionSheet(string title, string cancel, string destructive, string[] buttons, CancellationToken dismissed) =>
            await Show(Join("choose", title, null), buttons.Append(destructive).Append(cancel).ToArray(), cancel, dismissed) ?? cancel;

        public void ShowLoading(string title, MaskType? maskType) => _loading = title ?? "…";

        public void HideLoading() => _loading = null;

        public Task OpenAsync(Uri uri)
        {
            Screen.Event("opens " + uri + " in the browser");
            return Task.CompletedTask;
        }

        public Task ShareAsync(ShareTextRequest request) =>
            Show(Join("share", request.Title, request.Text), new[] { "Share", "Cancel" }, "Cancel", CancellationToken.None);

        public Task ComposeEmailAsync(EmailMessage message)
        {
            Screen.Event($"mail to {string.Join(", ", message.To)}: {message.Subject} ({message.Attachments.Count} attachments)");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Install-time permissions are granted when declared; run-time ones once the user allowed them.
        /// </summary>
        public Task<PermissionStatus> CheckStatusAsync(Permissions.BasePlatformPermission permission) =>
            Task.FromResult(permission.RequiredPermissions.All(p => _declared.Contains(p.androidPermission) && (!p.isRuntime || _granted.Contains(p.androidPermission)))
                ? PermissionStatus.Granted
                : PermissionStatus.Denied);

        /// <summary>
        /// The user allows each run-time permission the manifest declares; Android refuses the others.
        /// </summary>
        public Task<PermissionStatus> RequestAsync(Permissions.BasePlatformPermission permission)
        {
            foreach (var (name, isRuntime) in permission.RequiredPermissions)
            {
                var declared = _declared.Contains(name);
                if (declared && isRuntime) _granted.Add(name);
                Screen.Event($"permission {name}: {(declared ? "allowed" : "denied, not in the manifest")}");
            }
            return CheckStatusAsync(permission);
        }

        public static string Join(string kind, string title, string message) =>
            string.Join(": ", new[] { kind, string.Join(" — ", new[] { title, message }.Where(s => !string.IsNullOrEmpty(s))) }.Where(s => s.Length > 0));
    }

    static class Notifications
    {
        public static NotificationManager Manager => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        public static string Describe(Notification notification) =>
            string.Join(" — ", new[] { notification.Extras.GetString(Notification.ExtraTitle), notification.Extras.GetString(Notification.ExtraText) }
                .Where(s => !string.IsNullOrEmpty(s)));
    }
}
