using System.Collections.Generic;
using System.Linq;
using quadaRa.Core.Services.Settings;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// Keeps the accounts in the settings and saves the settings after each change. An account is
    /// found by equality, so a copy with the same credentials stands for the stored one.
    /// </summary>
    public class AccountManager : IAccountManager
    {
        private readonly ISettingsService _settingsService;

        public AccountManager(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        private List<Account> StoredAccounts => _settingsService.CurrentSettings.Accounts;

        public IReadOnlyList<IAccount> Accounts
        {
            get
            {
                lock (this)
                {
                    return StoredAccounts.ToList();
                }
            }
        }

        public void AddAccount(IAccount account)
        {
            lock (this)
            {
                if (StoredAccounts.Contains(account))
                    return;

                StoredAccounts.Add((Account) account);
            }

            _settingsService.Save();
        }

        public void RemoveAccount(IAccount account)
        {
            lock (this)
            {
                StoredAccounts.RemoveAll(stored => stored.Equals(account));
            }

            _settingsService.Save();
        }

        public IAccount ActivateAccount(IAccount account)
        {
            return SetActive(account, true);
        }

        public void DeactivateAccount(IAccount account)
        {
            SetActive(account, false);
        }

        /// <summary>
        /// The updated data replaces the stored account and keeps its activation, and what was chosen
        /// for it (SIP port, SIP client and uid, camera, the answer on an old gateway) where the update
        /// has none, as a login's freshly verified account.
        /// </summary>
        public void UpdateAccount(IAccount updatedAccountData)
        {
            lock (this)
            {
                var index = StoredAccounts.FindIndex(stored => stored.Equals(updatedAccountData));
                if (index < 0)
                    return;

                var updated = (Account) updatedAccountData;
                var stored = StoredAccounts[index];
                updated.IsActive = stored.IsActive;
                updated.SipPort ??= stored.SipPort;
                // A SIP login under way for the stored account ends first (GalreRo.RefreshSip).
                lock (stored)
                {
                    updated.SipClient ??= stored.SipClient;
                    updated.SipUid ??= stored.SipUid;
                }
                updated.LastUsedCameraId ??= stored.LastUsedCameraId;
                updated.DidConfirmOldSoftwareVersion ??= stored.DidConfirmOldSoftwareVersion;
                StoredAccounts[index] = updated;
            }

            _settingsService.Save();
        }

        private Account SetActive(IAccount account, bool isActive)
        {
            Account stored;
            lock (this)
            {
                stored = StoredAccounts.FirstOrDefault(a => a.Equals(account));
                if (stored == null)
                    return null;

                stored.IsActive = isActive;
                if (account is Account given)
                    given.IsActive = isActive;
            }

            _settingsService.Save();
            return stored;
        }
    }
}
