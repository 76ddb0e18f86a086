/*
 * Tests settings persistence over an in-memory store. CreateService wires a
 * SettingsMigrationService and a SettingsService to the same store, and a second call on that
 * store acts like the next app start reading what the first one saved. One test saves an account
 * and changed settings, then reloads them and checks what comes back. The other seeds the store
 * with legacy JSON and checks the migrated settings, the accounts, and that clearing ends the need
 * for migration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPClient.Interfaces;
using quadaRa.Core.Converter.Parser;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Settings;
using Xunit;

namespace quadaRa.Tests.Core
{
    [Collection("Core")]
    public class SettingsTests
    {
        /// <summary>
        /// A fixed current version, which the migration writes as LastInstalledVersion; the
        /// migration test asserts "2.12.0" for that reason.
        /// </summary>
        private class CurrentVersion : IVersionService
        {
            public VersionInfo GetCurrentVersion() => new VersionInfo("300", "2.12.0");
        }

        private static SettingsService CreateService(MemoryStore store)
        {
            // Container registrations from CoreTestSetup are made before the services are built.
            CoreTestSetup.Register();
            var migration = new SettingsMigrationService(new VersionParser(CoreTestSetup.Logger), new CurrentVersion(), store);
            return new SettingsService(CoreTestSetup.Logger, store, migration);
        }

        [Fact]
        public void SavedSettingsAndAccountsLoadAgain()
        {
            var store = new MemoryStore();
            var service = CreateService(store);
            var changes = new List<SettingsChanged>();
            // Every change notification is collected; the asserts look only at the most recent
            // one.
            service.OnChanged.Subscribe(changes.Add);

            // The account is added through an AccountManager over this service. It is saved with
            // LastStatus Online, which is not expected to survive a reload.
            new AccountManager(service).AddAccount(new Account("127.0.0.1:8443", "anna", "s3cret".AsSecureString())
            {
                SipPort = 5060,
                Features = new[] { Feature.FeatureIntercom },
                GatewayVersion = new Version(1, 9, 2),
                LastStatus = AccountStatus.Online
            });
            // Adding an account is reported as SettingsChanged.All.
            Assert.Equal(SettingsChanged.All, changes.Last());

            service.CurrentSettings.CurrentAudioSettings.DoRing = false;
            service.CurrentSettings.CurrentVideoSettings.VideoScaling = VideoScaleType.FactorTwo;
            // Two edits before a single Save come back as one notification with both flags OR-ed,
            // AudioDoRing | Video.
            service.Save().Wait();
            Assert.Equal(SettingsChanged.AudioDoRing | SettingsChanged.Video, changes.Last());

            // A second service over the same store reads back what the first one saved.
            var loaded = CreateService(store).CurrentSettings;
            Assert.False(loaded.CurrentAudioSettings.DoRing);
            Assert.Equal(VideoScaleType.FactorTwo, loaded.CurrentVideoSettings.VideoScaling);
            var account = Assert.Single(loaded.Accounts);
            Assert.Equal("anna", account.Username);
            // The password goes through a SecureString and must come back as the same text.
            Assert.Equal("s3cret", account.Password.AsString());
            Assert.Equal(new Version(1, 9, 2), account.GatewayVersion);
            Assert.Equal(new[] { Feature.FeatureIntercom }, account.Features);
            // The status is of one run: a loaded account is offline until logged in again.
            Assert.Equal(AccountStatus.ApiOffline, account.LastStatus);
        }

        /// <summary>
        /// Legacy JSON in the old format, with a current gateway and a cached one, and a
        /// LastInstalledVersion older than the fixed current version.
        /// </summary>
        private const string Legacy = @"{
            ""CurrentGeneralSettings"": { ""LastInstalledVersion"": { ""BuildVersion"": ""200"", ""StoreVersion"": ""2.10.3"" }, ""DoorCallFetchCount"": 20 },
            ""CurrentVideoSettings"": { ""VideoScaling"": 1 },
            ""CurrentAudioSettings"": { ""DoRing"": false, ""DoorBellSound"": ""Klingelton3.wav"" },
            ""CurrentGatewaySettings"": { ""Domain"": ""demo-gateway.example"", ""Username"": ""demo"", ""Passphrase"": ""12 34"",
                ""DeviceId"": ""D-1"", ""CameraId"": ""cam2"", ""SipPort"": 5061, ""UID"": ""uid-1"", ""SoftwareVersion"": ""1.8.0"" },
            ""CachedGatewaySettings"": { ""Domain"": ""127.0.0.1:8443"", ""Username"": ""anna"", ""Passphrase"": ""56 78"", ""SoftwareVersion"": ""1.9.0"" }
        }";

        [Fact]
        public void LegacySettingsAreMigratedOnceAndCleared()
        {
            var store = new MemoryStore();
            // The legacy settings are read from this key of the store.
            store.Values["meltenex_app_settings"] = Legacy;
            // The migration sees the store only through ILegacyStore.
            ILegacyStore legacy = store;
            var migration = new SettingsMigrationService(new VersionParser(CoreTestSetup.Logger), new CurrentVersion(), legacy);
            CoreTestSetup.Register();
            // Migration is needed while the legacy key holds data.
            Assert.True(migration.IsMigrationNeeded());

            var settings = migration.Migrate();
            // After migration the stored version is the current one, not the legacy value.
            Assert.Equal("2.12.0", settings.CurrentGeneralSettings.LastInstalledVersion.StoreVersion);
            Assert.Equal(20, settings.CurrentGeneralSettings.DoorCallFetchCount);
            // The legacy JSON has no HasAcceptedEula field, yet the migrated settings have it set.
            Assert.True(settings.CurrentGeneralSettings.HasAcceptedEula);
            Assert.Equal("Klingelton3.wav", settings.CurrentAudioSettings.DoorBellSound);
            // The legacy numeric VideoScaling of 1 is expected as FactorTwo.
            Assert.Equal(VideoScaleType.FactorTwo, settings.CurrentVideoSettings.VideoScaling);

            // The demo account stays active; the gateway cached behind it comes back inactive.
            Assert.Equal(2, settings.Accounts.Count);
            // The current gateway becomes the first account and the cached one the second.
            var demo = settings.Accounts[0];
            Assert.True(demo.IsDemoAccount && demo.IsActive);
            // The three fields are compared as one tuple, so a failure shows all of them.
            Assert.Equal((5061, "uid-1", "cam2"), (demo.SipPort, demo.SipUid, demo.LastUsedCameraId));
            // The legacy SoftwareVersion string "1.8.0" becomes the account's GatewayVersion
            // 1.8.0.
            Assert.Equal(new Version(1, 8, 0), demo.GatewayVersion);
            Assert.False(settings.Accounts[1].IsActive);
            Assert.Equal(AccountStatus.Inactive, settings.Accounts[1].LastStatus);

            // After clearing, IsMigrationNeeded is false, so the migration runs only once.
            migration.ClearLegacySettings();
            Assert.False(migration.IsMigrationNeeded());
        }
    }
}
