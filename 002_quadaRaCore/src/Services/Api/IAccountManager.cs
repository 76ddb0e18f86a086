/*
 * Declares how the account list is kept: accounts are added, removed, updated from new data, and
 * activated or deactivated, and activating one returns an account.
 */
using System.Collections.Generic;

namespace quadaRa.Core.Services.Api
{
    public interface IAccountManager
    {
        IReadOnlyList<IAccount> Accounts { get; }
        void AddAccount(IAccount account);
        void RemoveAccount(IAccount account);
        IAccount ActivateAccount(IAccount account);
        void DeactivateAccount(IAccount account);
        void UpdateAccount(IAccount updatedAccountData);
    }
}
