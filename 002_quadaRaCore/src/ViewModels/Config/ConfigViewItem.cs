/*
 * A bindable row for the config list. Setting its text, image, optional text, status or active
 * flag raises a change notification, and the row carries the action to run when it is chosen.
 */
using System;
using MvvmCross.ViewModels;
using quadaRa.Core.Services.Api;

namespace quadaRa.Core.ViewModels.Config
{
    public class ConfigViewItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Rows start active. A caller sets this to false to show a row as disabled, as the
        /// demo-mode row does.
        /// </summary>
        private bool _isActive = true;
        private string _text;
        private string _image;
        private string _optionalText;
        private AccountStatus? _connectionStatus;

        public bool IsActive
        {
            get { return _isActive; }
            // The notification is raised on every assignment, even when the value does not change.
            set
            {
                _isActive = value;
                RaisePropertyChanged(() => IsActive);
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public string Image
        {
            get { return _image; }
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public string OptionalText
        {
            get { return _optionalText; }
            set
            {
                _optionalText = value;
                RaisePropertyChanged(() => OptionalText);
            }
        }

        /// <summary>
        /// Null until a status is assigned; only the connection row is given one.
        /// </summary>
        public AccountStatus? ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged(() => ConnectionStatus);
            }
        }

        /// <summary>
        /// This does not notify. The selection command calls it directly, so a row needs a non-null
        /// action.
        /// </summary>
        public Action OnClick { get; set; }

        public ConfigViewItem(string text, string image, Action onClick, string optionalText = null)
        {
            // Values pass through the property setters, so each one raises a notification during
            // construction.
            Text = text;
            Image = image;
            OnClick = onClick;
            OptionalText = optionalText;
        }
    }
}
