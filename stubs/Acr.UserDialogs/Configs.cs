// Stand-in for the dialog configurations of Acr.UserDialogs (ToastConfig, ToastAction, AlertConfig,
// ConfirmConfig and their enums), with the members quadaRa calls.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public enum ToastPosition
    {
        Top,
        Bottom
    }

    public enum MaskType
    {
        Clear
    }

    /// <summary>
    /// A short message that goes away by itself after Duration, or earlier when disposed.
    /// </summary>
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        /// <summary>
        /// Optional button on the toast; its Action runs when the user taps it.
        /// </summary>
        public ToastAction Action { get; set; }
    }

    public class ToastAction
    {
        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";

        /// <summary>
        /// Runs once the user has dismissed the alert.
        /// </summary>
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";

        /// <summary>
        /// Runs with true for Ok and false for Cancel once the user has answered.
        /// </summary>
        public Action<bool> OnAction { get; set; }
    }
}
