/*
 * Shows log messages from the logger's OnLog stream with the newest first. It also lets the user
 * change the log level filter and choose whether logs are attached on feedback or crash, writing
 * both straight into the general settings. Incoming messages are collected on the task pool in
 * one-second batches and prepended to LogMessages under a lock; the delete command takes the same
 * lock when it empties the list. Closing saves any pending settings change before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Config
{
    public class LogViewModel : BaseNavigationViewModel
    {
        private readonly ILogger _logger;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Guards the replacement of LogMessages, since log batches arrive on task-pool threads
        /// while the delete command is run from the view.
        /// </summary>
        private readonly object _logMessagesLock = new object();

        private GeneralSettings GeneralSettings => _settingsService.CurrentSettings.CurrentGeneralSettings;

        public List<LogMessage> LogMessages { get; private set; }
        
        public ReactiveProperty<bool> AttachLogOnFeedbackOrCrash { get; set; }

        public ReactiveProperty<LogLevel> CurrentLogLevel { get; }

        public LogViewModel(
            ILogger logger,
            IVariables variables,
            ISettingsService settingsService,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _logger = logger;
            _settingsService = settingsService;

            LogMessages = new List<LogMessage>();

            CanGoBack.Value = true;
            GoBackCommand = new ReactiveAsyncCommand(OnClose);

            CurrentLogLevel = new ReactiveProperty<LogLevel>(this, nameof(CurrentLogLevel),
                    GeneralSettings.LogLevel);

            // Each new level is written to the settings and logged at Debug. It is then announced
            // as a LogMessages change so the shown list re-renders.
            CurrentLogLevel.Subscribe(
                newLogLevel =>
                {
                    GeneralSettings.LogLevel = newLogLevel;
                    _logger.Log($"changed log level filter to {newLogLevel}", LogLevel.Debug);
                    RaisePropertyChanged(() => LogMessages);
                })
                .DependsOn(ViewModelLifeTime);

            AttachLogOnFeedbackOrCrash = new ReactiveProperty<bool>(this, nameof(AttachLogOnFeedbackOrCrash),
                    GeneralSettings.AttachLogOnFeedbackOrCrash);

            AttachLogOnFeedbackOrCrash.Subscribe(attachLogOnFeedbackOrCrash =>
                GeneralSettings.AttachLogOnFeedbackOrCrash = attachLogOnFeedbackOrCrash)
                .DependsOn(ViewModelLifeTime); ;

            DeleteLogFileCommand = new MvxCommand(() =>
            {
                lock (_logMessagesLock)
                {
                    // A new empty list replaces the old one instead of clearing it, which is the
                    // same replace-and-notify pattern the log batches use.
                    LogMessages = new List<LogMessage>();
                }
                RaisePropertyChanged(() => LogMessages);
            });

            LogMessages.Clear();
            // Batches from seconds with no messages are filtered out before the handler runs.
            logger.OnLog
                .Schedule(CreateOn.TaskPool, NextOn.TaskPool)
                .Buffer(TimeSpan.FromSeconds(1))
                .Where(x => x != null && x.Any())
                .Subscribe(logMessages =>
                {
                    // reverse to pretend the log is read-rotated when being shown
                    lock (_logMessagesLock)
                    {
                        // Example: a batch of a, b, c arriving in that order, added to an existing
                        // list holding x, becomes c, b, a, x, so the newest message comes first.
                        var messages = new List<LogMessage>(logMessages.Reverse());
                        messages.AddRange(LogMessages);
                        LogMessages = messages;
                    }
                    RaisePropertyChanged(() => LogMessages);
                })
                .DependsOn(ViewModelLifeTime);
        }

        public ICommand DeleteLogFileCommand { get; }

        private async Task<bool> OnClose()
        {
            // Any pending settings change is saved without asking the user.
            if (_settingsService.Changes.Has(SettingsChanged.Any))
            {
                _settingsService.Save();
            }

            return await NavigationService.Close(this);
        }
    }
}
