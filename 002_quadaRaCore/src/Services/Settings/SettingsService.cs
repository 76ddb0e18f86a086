/*
 * Keeps the app's settings as JSON under one key in a secure store. Alongside it sit an in-memory
 * copy, a snapshot for change detection and undo, and a change stream that replays its latest
 * value. The constructor loads synchronously. Load migrates legacy data when needed, falls back to
 * defaults on any read error, and refreshes the snapshot and the logger level. Save and
 * SaveWithoutTriggerChange compare against the snapshot before writing, then reset it.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Models.Settings.Generic;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Core.Services.Settings
{
    public class SettingsService : ISettingsService
    {
        private const string SettingsKey = "meltenex_app_settings";

        private readonly ILogger _logger;
        private readonly ISecureStore _secureStore;
        private readonly ISettingsMigrationService _migrationService;

        private Models.Settings.Settings _undoSnapshot;

        /// <summary>
        /// BehaviorSubject replays the latest mask, so new subscribers get None until a change is
        /// first triggered.
        /// </summary>
        private readonly BehaviorSubject<SettingsChanged> _onChangedSubject =
            new BehaviorSubject<SettingsChanged>(SettingsChanged.None);

        public SettingsService(ILogger logger,
            ISecureStore secureStore,
            ISettingsMigrationService migrationService)
        {
            _logger = logger;
            _secureStore = secureStore;
            _migrationService = migrationService;

            try
            {
                // Wait blocks the constructor. Load handles read errors itself, so this catch only
                // sees errors from the snapshot or logger steps, rethrown wrapped in an
                // AggregateException.
                Load().Wait();
            }
            catch (Exception e)
            {
                _logger.Log("Can't load settings!", LogLevel.Fatal);
                _logger.LogException(e);
                throw;
            }
        }

        public Models.Settings.Settings CurrentSettings { get; private set; }

        public IObservable<SettingsChanged> OnChanged => _onChangedSubject;

        public async Task Load()
        {
            try
            {
                Models.Settings.Settings settings;

                if (_migrationService.IsMigrationNeeded())
                {
                    _logger.Log("Migration of settings is needed");

                    settings = _migrationService.Migrate();
                    // CurrentSettings is set before Save because Save serializes it. The snapshot
                    // is still null here, so Save reports None.
                    CurrentSettings = settings;

                    await Save();

                    _logger.Log("Migrated legacy settings. Now clearing the legacy settings data...");

                    // Legacy data is cleared only after the save succeeds. If Save throws, the
                    // catch below switches to defaults and the legacy data stays.
                    _migrationService.ClearLegacySettings();
                }
                else
                    settings = JsonConvert.DeserializeObject<Models.Settings.Settings>(await _secureStore.Get(SettingsKey));

                // Deserializing an empty string or the JSON literal null gives null, which falls
                // back to defaults like corrupt data.
                if (settings == null)
                {
                    LogCorruptOrNotAvailableSettings(new NullReferenceException("deserialized settings object is null"));
                    CurrentSettings = new Models.Settings.Settings();
                }
                else
                    CurrentSettings = settings;
            }
            catch (Exception err)
            {
                LogCorruptOrNotAvailableSettings(err);
                CurrentSettings = new Models.Settings.Settings();
            }

            CreateUndoSnapshot();

            _logger.MinLogLevel = CurrentSettings.CurrentGeneralSettings.LogLevel;
        }

        public async Task Save()
        {
            // Changes are computed before the write because CreateUndoSnapshot resets the
            // baseline. Subscribers are notified even when the mask is None.
            var changes = GetSettingsChanged();

            string json = JsonConvert.SerializeObject(CurrentSettings);
            await _secureStore.Set(SettingsKey, json);

            CreateUndoSnapshot();

            _logger.MinLogLevel = CurrentSettings.CurrentGeneralSettings.LogLevel;
            TriggerChanged(changes);
        }

        public async Task SaveWithoutTriggerChange()
        {
            var changes = GetSettingsChanged();

            // Nothing has changed since the snapshot, so the store is not written.
            if (changes == SettingsChanged.None)
                return;

            string json = JsonConvert.SerializeObject(CurrentSettings);
            await _secureStore.Set(SettingsKey, json);

            CreateUndoSnapshot();
        }

        private SettingsChanged GetSettingsChanged()
        {
            if (_undoSnapshot is null)
                return SettingsChanged.None;

            return CurrentSettings.CompareChanges(_undoSnapshot);
        }

        /// <summary>
        /// Undos settings changes since last save (or load)
        /// </summary>
        public void Undo()
        {
            // Clones the snapshot so that later edits to CurrentSettings leave the baseline
            // intact.
            CurrentSettings = _undoSnapshot.Clone();
        }

        /// <summary>
        /// Returns changes that were made compared to last save (or load)
        /// </summary>
        public SettingsChanged Changes
        {
            get
            {
                return CurrentSettings.CompareChanges(_undoSnapshot);
            }
        }

        private void LogCorruptOrNotAvailableSettings(Exception err)
        {
            _logger.Log(
                $"Settings File is not available or corrupt. Default Settings are used",
                LogLevel.Error);
            _logger.LogException(err, logLevel: LogLevel.Error);
        }

        private void CreateUndoSnapshot()
        {
            _undoSnapshot = CurrentSettings.Clone();
        }

        /// <summary>
        /// Raw store access under any key, with the caller converting between string and T.
        /// </summary>
        public async Task<T> Get<T>(string key, Func<string, T> deserialize)
        {
            return deserialize(await _secureStore.Get(key));
        }

        public async Task Put<T>(string key, T value, Func<T, string> serialize)
        {
            await _secureStore.Set(key, serialize(value));
        }

        public void TriggerChanged(SettingsChanged changesMask)
        {
            _onChangedSubject.OnNext(changesMask);
        }
    }
}
