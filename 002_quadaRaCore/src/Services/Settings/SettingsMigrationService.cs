/*
 * Moves settings from a legacy single-JSON store into the current Settings model.
 * IsMigrationNeeded reads the legacy document. It asks for migration only when the document holds
 * gateway settings and its recorded store version is older than the running app's version. Migrate
 * parses the same document again and copies the general, video and audio sections. It turns the
 * current gateway entry, and for a demo account also the cached one, into Account objects,
 * decrypting each stored passphrase along the way. ClearLegacySettings then blanks the entry, so
 * later IsMigrationNeeded calls return false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using quadaRa.Core.Converter.Parser;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services.Api;
using MvvmCross;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using IPClient.Interfaces;

namespace quadaRa.Core.Services.Settings;

using Settings = quadaRa.Core.Models.Settings.Settings;

public class SettingsMigrationService : ISettingsMigrationService
{
    /// <summary>
    /// Key of the legacy entry that holds the whole settings document as one JSON string;
    /// IsMigrationNeeded and Migrate read it and ClearLegacySettings blanks it.
    /// </summary>
    private const string LegacySettingsKey = "meltenex_app_settings";
    
    /// <summary>
    /// Turns the legacy StoreVersion string into a value that can be compared with the running
    /// app's version.
    /// </summary>
    private readonly IVersionParser _versionParser;
    private readonly IVersionService _versionService;
    private readonly ILegacyStore _legacyStore;

    public SettingsMigrationService(IVersionParser versionParser, IVersionService versionService, ILegacyStore legacyStore)
    {
        _versionParser = versionParser;
        _versionService = versionService;
        _legacyStore = legacyStore;
    }

    public bool IsMigrationNeeded()
    {
        // An empty or whitespace entry means nothing was stored or the entry was already cleared,
        // so there is nothing to migrate.
        var legacy = _legacyStore.Get(LegacySettingsKey);
        if (string.IsNullOrWhiteSpace(legacy))
            return false;

        var rootToken = JsonConvert.DeserializeObject(legacy) as JObject;

        // Without a CurrentGatewaySettings section the document is not treated as a migratable
        // legacy layout.
        if (rootToken["CurrentGatewaySettings"] == null)
            return false;

        // Reads CurrentGeneralSettings.LastInstalledVersion.StoreVersion; migration runs only when
        // that version is strictly older, so a document written by the current or a newer version
        // is left alone.
        var legacyVersion = rootToken["CurrentGeneralSettings"]["LastInstalledVersion"].Value<string>("StoreVersion");
        return _versionParser.Parse(legacyVersion) < _versionService.GetCurrentVersion().GetVersion();
    }

    /// <summary>
    /// Expects IsMigrationNeeded to have returned true, because it rereads the entry and indexes
    /// its sections without null checks. Returns a new Settings object and neither writes nor
    /// clears the legacy entry.
    /// </summary>
    public Settings Migrate()
    {
        var legacySettings = JsonConvert.DeserializeObject(_legacyStore.Get(LegacySettingsKey)) as JObject;
        var settings = new Settings();
        // General Settings    
        var generalJson = legacySettings["CurrentGeneralSettings"].ToString();
        var videoJson = legacySettings["CurrentVideoSettings"].ToString();
        var audioJson = legacySettings["CurrentAudioSettings"].ToString();
        var gatewayToken = legacySettings["CurrentGatewaySettings"];
        
        settings.CurrentGeneralSettings = JsonConvert.DeserializeObject<GeneralSettings>(generalJson);
        // Replaces the legacy recorded version with the running app's version, so the migrated
        // settings record the version that produced them.
        settings.CurrentGeneralSettings.LastInstalledVersion = _versionService.GetCurrentVersion();
        settings.CurrentVideoSettings = JsonConvert.DeserializeObject<VideoSettings>(videoJson);
        settings.CurrentAudioSettings = JsonConvert.DeserializeObject<AudioSettings>(audioJson);

        // An account is built only when the gateway section has content and all of domain,
        // username and passphrase are non-blank; otherwise the else branch yields no accounts.
        if (gatewayToken.HasValues &&
            !string.IsNullOrWhiteSpace(gatewayToken.Value<string>("Domain")) &&
            !string.IsNullOrWhiteSpace(gatewayToken.Value<string>("Username")) &&
            !string.IsNullOrWhiteSpace(gatewayToken.Value<string>("Passphrase")))
        {
            // The current gateway becomes the single active account. SipPort and
            // DidConfirmOldSoftwareVersion stay null when missing, and an unparsable
            // SoftwareVersion such as "abc" gives a null GatewayVersion rather than an error. The
            // account starts as ApiOffline and is granted only the Call feature.
            settings.Accounts = new List<Account>()
            {
                new Account(
                    gatewayToken.Value<string>("Domain"),
                    gatewayToken.Value<string>("Username"),
                    Deofuscate_Pre_2_11_45_Passphrase(gatewayToken.Value<string>("Passphrase")).AsSecureString())
                {
                    IsActive = true,
                    GatewayDeviceId = gatewayToken.Value<string>("DeviceId"),
                    LastUsedCameraId = gatewayToken.Value<string>("CameraId"),
                    SipPort = gatewayToken.Value<int?>("SipPort"),
                    SipUid = gatewayToken.Value<string>("UID"),
                    GatewayVersion = Version.TryParse(gatewayToken.Value<string>("SoftwareVersion"), out var version)
                        ? version
                        : null,
                    Features = new Feature[]
                    {
                        Feature.Call
                    },
                    LastStatus = AccountStatus.ApiOffline,
                    DidConfirmOldSoftwareVersion = gatewayToken.Value<bool?>("DidConfirmOldSoftwareVersion")
                }
            };

            // A user who already had a working gateway is treated as having accepted the EULA and
            // seen onboarding, so those screens are skipped.
            settings.CurrentGeneralSettings.HasAcceptedEula = true;
            settings.CurrentGeneralSettings.HasViewedOnBoarding = true;

            // For a demo account, the gateway kept in CachedGatewaySettings is migrated as a
            // second account, under the same non-blank checks as the first.
            if (settings.Accounts.First().IsDemoAccount)
            {
                var cachedGatewayToken = legacySettings["CachedGatewaySettings"];
                if (cachedGatewayToken.HasValues &&
                    !string.IsNullOrWhiteSpace(cachedGatewayToken.Value<string>("Domain")) &&
                    !string.IsNullOrWhiteSpace(cachedGatewayToken.Value<string>("Username")) &&
                    !string.IsNullOrWhiteSpace(cachedGatewayToken.Value<string>("Passphrase")))
                {
                    settings.Accounts.Add(
                        new Account(
                            cachedGatewayToken.Value<string>("Domain"),
                            cachedGatewayToken.Value<string>("Username"),
                            Deofuscate_Pre_2_11_45_Passphrase(cachedGatewayToken.Value<string>("Passphrase")).AsSecureString())
                        {
                            // The cached account is added as inactive with status Inactive, so the
                            // first account stays the only active one.
                            IsActive = false,
                            GatewayDeviceId = cachedGatewayToken.Value<string>("DeviceId"),
                            LastUsedCameraId = cachedGatewayToken.Value<string>("CameraId"),
                            SipPort = cachedGatewayToken.Value<int?>("SipPort"),
                            SipUid = cachedGatewayToken.Value<string>("UID"),
                            GatewayVersion = Version.TryParse(cachedGatewayToken.Value<string>("SoftwareVersion"),
                                out var cachedGatewayVersion)
                                ? cachedGatewayVersion
                                : null,
                            Features = new Feature[]
                            {
                                Feature.Call
                            },
                            LastStatus = AccountStatus.Inactive,
                            DidConfirmOldSoftwareVersion =
                                cachedGatewayToken.Value<bool?>("DidConfirmOldSoftwareVersion")
                        });
                }
            }
        }
        else
        {
            // No usable gateway: start with an empty account list and show onboarding again;
            // HasAcceptedEula keeps whatever the legacy general section held.
            settings.Accounts = new List<Account>();
            settings.CurrentGeneralSettings.HasViewedOnBoarding = false;
        }
        
        return settings;
    }

    public void ClearLegacySettings()
    {
        // Overwrites the entry with an empty string rather than removing it; IsMigrationNeeded
        // treats a blank entry as nothing to migrate.
        _legacyStore.Set(LegacySettingsKey, String.Empty);
    }

    /// <summary>
    /// Decrypts a passphrase stored as space-separated decimal byte values, for example "12 200 7"
    /// becomes bytes 12, 200 and 7. It uses Rijndael in CBC mode with a key derived from a fixed
    /// passphrase and salt. Returns the decrypted UTF-8 text, or an empty string for empty input or
    /// on any failure, which is logged rather than thrown.
    /// </summary>
    private string Deofuscate_Pre_2_11_45_Passphrase(string obfuscatedPassphrase)
    {
        string passPhrase = "LEGACY_PASSPHRASE_PLACEHOLDER";
        var hashAlgorithm = "SHA1";
        int strengthInBits = 256;
        int derivationIterations = 2;
        
        // saltvalue and initVector MUST be in ASCII, that's the way the encryption used it at that time
        byte[] initVectorBytes = Encoding.ASCII.GetBytes("LEGACY_IV_PLACEHOLDER"); // initialization vector
        byte[] saltValueBytes = Encoding.ASCII.GetBytes("LEGACY_SALT_PLACEHOLDER"); // salt

        if (obfuscatedPassphrase == string.Empty)
            return string.Empty;

        string deobfuscatedPassphrase = string.Empty;

        try
        {
            // A token that is not a number from 0 to 255, such as "300", or an empty token from a
            // double space, makes byte.Parse throw; the catch below turns that into an empty
            // result.
            byte[] cipherTextBytes = Array.ConvertAll(obfuscatedPassphrase.Split(' '), input => { return byte.Parse(input); });

            byte[] plainTextBytes;
            if (cipherTextBytes is not null && cipherTextBytes.Length != 0)
            {
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;

                    using (PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, derivationIterations))
                    {
                        // 256 bits / 8 = 32 bytes of derived key material are used as the cipher
                        // key.
                        byte[] keyBytes = password.GetBytes(strengthInBits / 8);

                        using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                        {
                            using (var memoryStream = new MemoryStream(cipherTextBytes))
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The plaintext is never longer than the ciphertext, so a buffer
                                // of that size is enough. The stream strips the padding, and the
                                // result is trimmed to the bytes actually read: for example, 32
                                // cipher bytes yielding 20 plain bytes give a 20-byte array.
                                byte[] tmp = new byte[cipherTextBytes.Length];
                                int read = cryptoStream.Read(tmp, 0, tmp.Length);
                                if (read == tmp.Length)
                                    plainTextBytes = tmp;
                                else
                                {
                                    plainTextBytes = new byte[read];
                                    Array.Copy(tmp, plainTextBytes, read);
                                }
                            }
                        }
                    }
                }
            }
            else
                plainTextBytes = cipherTextBytes;

            deobfuscatedPassphrase = Encoding.UTF8.GetString(plainTextBytes);
        }
        catch (Exception ex)
        {
            // Failures in parsing, key derivation or decryption, such as bad padding, are logged
            // through the IoC-resolved logger, and the method returns the empty string set above.
            Mvx.IoCProvider.Resolve<ILogger>().Log($"Could not deobfuscate given text: {ex.Message}", LogLevel.Error);
        }

        return deobfuscatedPassphrase;
    }
}
