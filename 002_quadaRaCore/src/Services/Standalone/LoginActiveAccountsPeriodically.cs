/*
 * Keeps accounts connected in the background. It logs in active accounts whose last status
 * includes ApiOffline, once at construction and again after each retry interval. Separately, it
 * checks the status of all accounts on a longer interval. Both loops are handed to this Disposer
 * through DependsOn.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MvvmCross;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Standalone
{
    public class LoginActiveAccountsPeriodically : Disposer, ILoginWhenAppComesToForeground
    {
        public LoginActiveAccountsPeriodically(IGalreRo galreRo, IAccountManager accountManager, IPermissionService permissionService)
        {
            Observable.Merge(
                    Observable.Timer(Constants.StartLoginRetryInterval, Schedulers.TaskPool)
                        .SelectMany(_ => LoginAllOfflineAccounts(accountManager, galreRo, permissionService))
                        .Repeat(),
                    LoginAllOfflineAccounts(accountManager, galreRo, permissionService))
                .Subscribe(_ => { }, err => Mvx.IoCProvider.Resolve<ILogger>().LogException(err)).DependsOn(this);

            // Observable.For checks accounts one after another, so an error from one account ends
            // that round. The error is then logged and ignored, and Repeat restarts the timer.
            Observable.Timer(Constants.LongConnectionStatusCheckInterval, Schedulers.TaskPool)
                .SelectMany(_ =>
                    Observable.For(accountManager.Accounts,
                        acc => galreRo.CheckAccountStatus(acc).Select(status => (acc, status))))
                .LogError()
                .IgnoreError()
                .Repeat()
                .Subscribe().DependsOn(this);
        }

        /// <summary>
        /// The accounts are enumerated at subscription, so each round sees the current list. Logins
        /// run concurrently under SelectMany, and each login has its own LogError and IgnoreError.
        /// </summary>
        private IObservable<Unit> LoginAllOfflineAccounts(IAccountManager accountManager, IGalreRo galreRo, IPermissionService permissionService)
            => Observable.For(accountManager.Accounts.Where(acc => acc.IsActive), Observable.Return)
                .Where(a => a.LastStatus.HasFlag(AccountStatus.ApiOffline))
                .SelectMany(a => galreRo.Login(a).LogError().IgnoreError())
                .AsUnit();
    }
}
