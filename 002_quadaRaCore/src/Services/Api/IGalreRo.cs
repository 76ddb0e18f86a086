/*
 * Extends the account selector with gateway sign-in. CheckGateway reads a domain's gateway
 * identity and version, and Verify turns a domain, user name and password into an account. Login
 * and Logout act on an account, CheckAccountStatus reports its offline flags, and ActiveAccounts
 * holds the current list as a reactive property.
 */
using quadaRa.Core.Common;
using quadaRa.Core.Utils;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Security;

namespace quadaRa.Core.Services.Api
{
    public interface IGalreRo : IAccountSelector
    {
        public IReadOnlyReactiveProperty<IReadOnlyList<IAccount>> ActiveAccounts { get; }
        /// <summary>
        /// Results come in a tuple: the gateway's id, name, type and software version.
        /// </summary>
        public IObservable<(string deviceId, string deviceName, string deviceType, Version version)> CheckGateway(string domain);
        public IObservable<IAccount> Verify(string domain, string username, SecureString password);
        public IObservable<IAccount> Login(IAccount account);
        [return: HotObservable]
        public IObservable<Unit> Logout(IAccount account);
        public IObservable<AccountStatus> CheckAccountStatus(IAccount account);
    }
}
