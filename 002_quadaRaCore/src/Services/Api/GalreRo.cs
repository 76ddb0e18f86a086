/*
 * Verifies gateway accounts against the gateway's HTTP API, keeps the logged-in accounts as a
 * reactive list, and picks which stored account serves door calls, the Paketbox and the alarm
 * panel. Verify zips the status and feature calls into a new account, then runs
 * CheckAccountStatus, whose OR-ed flags become an exception when the API, SIP or Paketbox check
 * fails. Login reuses an equal active account or adds the verified one. Status results are written
 * to the account, handed to the account manager and copied onto the equal entry in ActiveAccounts.
 * The door-call getter disposes SIP clients on the other active accounts before RefreshSip logs in
 * or re-enables SIP for the chosen one.
 */
using IPClient.Api;
using IPClient.Interfaces;
using IPClient.Model;
using Newtonsoft.Json;
using quadaRa.Core.Common;
using quadaRa.Core.Converter.Parser;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using LanteVio.Protocols.SIP;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// The only state held here is the active-account list; accounts are changed in place through
    /// casts to Account, so every IAccount passed in must be an Account.
    /// </summary>
    public class GalreRo : IGalreRo, IAccountSelector
    {
        private readonly IVariables _variables;
        private readonly ILogger _logger;
        private readonly IApi _api;
        private readonly ISipService _sipService;
        private readonly IVersionParser _versionParser;
        private readonly IAccountManager _accountManager;
        private readonly IDeveloperModeService _developerModeService;

        /// <summary>
        /// Starts empty and is replaced by a new list on every login or logout, so each change
        /// reaches subscribers.
        /// </summary>
        private readonly ReactiveProperty<IReadOnlyList<IAccount>> _activeAccounts;

        public GalreRo(IVariables variables, ILogger logger, IApi api, ISipService sipService,
            IVersionParser versionParser, IAccountManager accountManager, IDeveloperModeService developerModeService
        )
        {
            _variables = variables;
            _logger = logger;
            _api = api;
            _sipService = sipService;
            _versionParser = versionParser;
            _accountManager = accountManager;
            _developerModeService = developerModeService;
            _activeAccounts = new ReactiveProperty<IReadOnlyList<IAccount>>(new List<IAccount>(), false);
        }

        public IReadOnlyReactiveProperty<IReadOnlyList<IAccount>> ActiveAccounts => _activeAccounts;

        /// <summary>
        /// Probes a domain without an account: the base URL is built from the domain with the
        /// /api/v1 path, and the status reply is reduced to device data with the software version
        /// parsed.
        /// </summary>
        public IObservable<(string deviceId, string deviceName, string deviceType, Version version)> CheckGateway(
            string domain
        ) =>
            _api.CallApi<StatusResponse>(api => api.StatusGetAsync(), domain.CreateApiBaseUrl("/api/v1"))
                .Select(x =>
                    (x.DeviceId, x.DeviceName, x.DeviceType, _versionParser.Parse(x.SoftwareVersion)));

        /// <summary>
        /// Emits a fully populated account or an error: ApiNotAvailableException,
        /// SipApiNotAvailableException or PacketBoxApiNotAvailableException from the status check,
        /// a logged error, or a timeout after _variables.LoginTimeout that covers every step,
        /// status checks included.
        /// </summary>
        public IObservable<IAccount> Verify(string domain, string username, SecureString password)
        {
            // Only authenticates the two API calls; the account that is emitted is a fresh
            // instance built in the Zip selector.
            var verifyAccount = new Account(domain, username, password);

            return ReactiveUtils
                .LogError<Account, Exception>(
                    _api.CallApi<StatusResponse>(api => api.StatusGetAsync(), verifyAccount)
                        .Zip(_api.CallApi<FeatureResponse>(api => api.IpclientFeatureGetAsync(), verifyAccount)
                                .EvaluateFeatures()
                                .Select(features =>
                                {
                                    // fix missing sipc
                                    if (domain.DomainsEqual("1.devices.gateway.example"))
                                    {
                                        // For this one domain the five features are added when the
                                        // gateway did not report them; each Contains check keeps
                                        // the list free of duplicates.
                                        if (!features.Contains(Feature.FeatureIntercom))
                                        {
                                            features.Add(Feature.FeatureIntercom);
                                        }

                                        if (!features.Contains(Feature.FeaturePaketbox))
                                        {
                                            features.Add(Feature.FeaturePaketbox);
                                        }

                                        if (!features.Contains(Feature.FeatureAlarmPanel))
                                        {
                                            features.Add(Feature.FeatureAlarmPanel);
                                        }

                                        if (!features.Contains(Feature.FeatureSipC))
                                        {
                                            features.Add(Feature.FeatureSipC);
                                        }

                                        if (!features.Contains(Feature.FeatureSipD))
                                        {
                                            features.Add(Feature.FeatureSipD);
                                        }
                                    }

                                    // Alarm panel is also forced when developer mode is on at the
                                    // moment the features arrive, or for a second hard-coded
                                    // address; the Contains check avoids a duplicate when the
                                    // branch above already added it.
                                    if (_developerModeService.IsDevModeActive.Value ||
                                        domain.DomainsEqual("192.168.80.152:5000"))
                                    {
                                        // feature for developer only
                                        if (!features.Contains(Feature.FeatureAlarmPanel))
                                        {
                                            features.Add(Feature.FeatureAlarmPanel);
                                        }
                                    }

                                    return features;
                                }),
                            // combine status and features
                            (info, features) => new Account(domain, username, password)
                            {
                                Features = features.ToArray(),
                                GatewayDeviceId = info.DeviceId,
                                GatewayVersion = _versionParser.Parse(info.SoftwareVersion),
                                GatewayDeviceType = info.DeviceType,
                                GatewayDeviceName = info.DeviceName
                            })
                        .SelectMany(acc =>
                            CheckAccountStatus(acc)
                                .Select(status =>
                                {
                                    // Flags are tested in the order API, SIP, Paketbox, so when
                                    // several checks fail the earliest wins; e.g. a status of
                                    // Online|SipOffline|PaketBoxOffline throws
                                    // SipApiNotAvailableException.
                                    if (!status.HasFlag(AccountStatus.ApiOffline))
                                    {
                                        if (!status.HasFlag(AccountStatus.SipOffline))
                                        {
                                            if (!status.HasFlag(AccountStatus.PaketBoxOffline))
                                            {
                                                return acc;
                                            }

                                            throw new PacketBoxApiNotAvailableException();
                                        }

                                        throw new SipApiNotAvailableException();
                                    }

                                    throw new ApiNotAvailableException();
                                }))
                        .CatchCancellationErrors(_logger), _logger,
                    e => $"Error during verify: {e.ToLongMessage()}", LogLevel.Error,
                    category: LogCategory.Network)
                .Timeout(_variables.LoginTimeout);
        }

        /// <summary>
        /// Returns the already active instance when one compares equal, with no network call, so
        /// repeated logins share one account object.
        /// </summary>
        public IObservable<IAccount> Login(IAccount account)
        {
            var loggedInAccount = ActiveAccounts.Value.FirstOrDefault(acc => Equals(acc, account));

            if (loggedInAccount != null)
            {
                return Observable.Return(loggedInAccount);
            }

            // The side effects below run only for a new login; errors are logged and still reach
            // the subscriber.
            return Verify(account.Domain, account.Username, account.Password)
                .Do(verifiedAccount =>
                {
                    // Distinct keeps one entry per account even if an equal account was added
                    // while Verify ran.
                    _activeAccounts.Value = _activeAccounts.Value.Append(verifiedAccount).Distinct().ToList();
                    ((Account) verifiedAccount).LastStatus = verifiedAccount.LastStatus;
                    // Hands the verified account, with its features and gateway data, to the
                    // account manager.
                    _accountManager.UpdateAccount(verifiedAccount);
                    _logger.Log(
                        $"Login successful: {verifiedAccount.Username}@{verifiedAccount.Domain} - Gateway: #{verifiedAccount.GatewayDeviceId} ({verifiedAccount.GatewayVersion})");
                })
                .LogError(_logger, err => $"Error during login: {err.ToLongMessage()}");
        }

        /// <summary>
        /// Hot: Observable.Start begins the work at once without waiting for a subscriber, so the
        /// logout happens even if the result is never observed.
        /// </summary>
        [return: HotObservable]
        public IObservable<Unit> Logout(IAccount account) =>
            Observable.Start(() =>
            {
                // The passed account and the equal active instance may be different objects, so
                // both are marked ApiOffline and both are disposed.
                var loggedInAccount = _activeAccounts.Value.FirstOrDefault(acc => Equals(acc, account));
                ((Account) account).LastStatus = AccountStatus.ApiOffline;
                if (loggedInAccount != null)
                {
                    ((Account) loggedInAccount).LastStatus = AccountStatus.ApiOffline;
                    // Removal goes by Equals, so every entry equal to the account is dropped, and
                    // the new list notifies ActiveAccounts subscribers.
                    _activeAccounts.Value = _activeAccounts.Value
                        .Where(acc => !Equals(acc, loggedInAccount))
                        .Distinct().ToList();
                    _accountManager.UpdateAccount(loggedInAccount);

                    loggedInAccount.Dispose();
                }
                // Disposed even when the account was not logged in.
                account.Dispose();
            });

        /// <summary>
        /// Merges one result per check into a flag set; which checks run depends on the account's
        /// features and on whether it already holds a SIP client.
        /// </summary>
        public IObservable<AccountStatus> CheckAccountStatus(IAccount verifiedAccount)
        {
            if (verifiedAccount.Features == null)
            {
                _logger.Log("account has no Features! It must be created via Verify or Login method to have assigned Features", LogLevel.Warning);
            }
            
            // An account without features, e.g. one built outside Verify, reports Inactive with no
            // network call and no stored status update.
            if (!verifiedAccount.IsActive || verifiedAccount.Features == null)
            {
                return Observable.Return(AccountStatus.Inactive);
            }

            // Each check maps success to Online and failure to its own offline flag, so a failing
            // check does not end the stream.
            IObservable<AccountStatus> observable =
                _api.CallApi<StatusResponse>(api => api.StatusGetAsync(), verifiedAccount)
                    .Select(_ => AccountStatus.Online)
                    .Catch((Exception _) => Observable.Return(AccountStatus.ApiOffline));

            // Without a SIP client, an intercom account's SIP side is judged by whether the call
            // log endpoint answers.
            if (verifiedAccount.SipClient == null &&
                verifiedAccount.Features.Contains(Feature.FeatureIntercom))
            {
                // no client logged in => test feature availability instead
                observable = observable.Merge(
                    _api.CallApi<CallLogResponse>(api => api.IpclientCallLogGetAsync(), verifiedAccount)
                        .Select(_ => AccountStatus.Online)
                        .Catch((Exception _) => Observable.Return(AccountStatus.SipOffline))
                );
            }
            else if (verifiedAccount.SipClient != null) // client logged in => test directly and avoid strain on api
            {
                // Reads the client's registration state synchronously; any state other than
                // Registered counts as SipOffline.
                observable = observable.Merge(Observable.Return(verifiedAccount.SipClient.CurrentStatus.Value ==
                                                                SIPClient.Status.Registered
                    ? AccountStatus.Online
                    : AccountStatus.SipOffline));
            }

            // Independent of the SIP branch; only accounts with the Paketbox feature probe the
            // shipping providers endpoint.
            if (verifiedAccount.Features.Contains(Feature.FeaturePaketbox))
            {
                observable = observable.Merge(
                    _api.CallApi<List<ShippingProvider>>(api => api.ShippingProvidersGetAsync(), verifiedAccount)
                        .Select(_ => AccountStatus.Online)
                        .Catch((Exception _) => Observable.Return(AccountStatus.PaketBoxOffline)));
            }

            // Aggregate emits once, after every merged check completes, OR-ing the flags onto
            // Online; e.g. status ok, call log failing and shipping providers ok give
            // Online|SipOffline. The outer Catch maps any remaining error to ApiOffline.
            return observable
                .Aggregate(AccountStatus.Online, (a, n) => a | n)
                .Catch((Exception _) => Observable.Return(AccountStatus.ApiOffline))
                .Do(status =>
                {
                    ((Account) verifiedAccount).LastStatus = status;
                    // The status goes to the passed account and the manager, then is copied onto
                    // the equal ActiveAccounts entry, which may be a separate object.
                    _accountManager.UpdateAccount(verifiedAccount);

                    // update ActiveAccounts
                    var acc = ActiveAccounts.Value.FirstOrDefault(a => a.Equals(verifiedAccount)) as Account;
                    if (acc != null)
                    {
                        acc.LastStatus = status;
                    }
                });
        }

        /// <summary>
        /// Deferred so the client check runs at subscription time. Only intercom accounts get a SIP
        /// client; others pass through unchanged.
        /// </summary>
        private IObservable<IAccount> RefreshSip(IAccount account) =>
            Observable.Defer(() =>
            {
                if (account.Features.Contains(Feature.FeatureIntercom))
                {
                    // A missing or disposed client is replaced by a fresh login with a new SIP
                    // uid; an existing but unregistered client is only re-enabled.
                    // The check and the login are made holding the account (as AccountManager.UpdateAccount
                    // does), so callers on two threads at once make one client, kept by the stored account.
                    lock (account)
                    {
                        // SipLogin gets a non-null port here, so a failed login is not retried on
                        // another port; the failure is recorded as SipOffline and the account is
                        // still emitted.
                        if (account.SipClient == null || account.SipClient.IsDisposed)
                        {
                            // create SIP account            
                            string sipUid = Guid.NewGuid().ToString();

                            // Wait blocks while the lock is held; the stored client and uid change
                            // only when the login succeeds.
                            return Observable.Return(SipLogin(account.Domain, account.Username, account.Password,
                                    account.SipPort ?? Constants.DefaultSipPort, sipUid)
                                .Select(client =>
                                {
                                    ((Account) account).SipClient = client;
                                    ((Account) account).SipUid = sipUid;
                                    ((Account) account).LastStatus = AccountStatus.Online;
                                    return account;
                                })
                                .Catch((Exception e) =>
                                {
                                    ((Account) account).LastStatus = AccountStatus.SipOffline;

                                    // don't pass the error to stream because sip is another service and not always necessary. it's handled by "lastStatus"
                                    return Observable.Return(account);
                                })
                                .Wait());
                        }
                    }

                    // Reached only when a live client already existed; the account is emitted
                    // right away, without waiting for the client to reach Registered.
                    if (account.SipClient.CurrentStatus.Value != SIPClient.Status.Registered)
                    {
                        account.SipClient.Enabled = true;
                    }
                }

                return Observable.Return(account);
            });

        /// <summary>
        /// Logs in on SslSipPort unless a port is given, using the same uid for both attempts.
        /// </summary>
        private IObservable<ISipClient> SipLogin(string domain, string username, SecureString password,
            int? sipPort = null, string sipUid = null)
        {
            string uid = sipUid ?? Guid.NewGuid().ToString();
            int preferredSipPort = sipPort ?? Constants.SslSipPort;
            int alternativeSipPort = Constants.DefaultSipPort;

            return _sipService.Login(domain.RemovePort().RemoveProtocol(), preferredSipPort, username, password, uid)
                .Catch((Exception e) =>
                {
                    // A given port is never swapped, so its failure passes straight through; only
                    // the default attempt falls back to DefaultSipPort, whose failure then reaches
                    // the caller.
                    if (sipPort != null) return Observable.Throw<ISipClient>(e);

                    // fall back when sip port 5061 was tested the first time and test second port on 5060
                    return _sipService.Login(domain.RemovePort().RemoveProtocol(), alternativeSipPort, username,
                        password, uid);
                });
        }

        /// <summary>
        /// Picks the door-call account from the account manager's stored accounts, ranked against
        /// the current active list; Take(1) ends after the first list that yields a candidate, and
        /// RefreshSip then prepares its SIP client.
        /// </summary>
        public IObservable<IAccount> GetDoorCallAccount() =>
            ActiveAccounts
                .Select(loggedInAccounts =>
                {
                    // Tiers: an active intercom account whose logged-in equal is not ApiOffline;
                    // else one that is logged in at all; else any active intercom account. For an
                    // account not logged in, LastStatus is null, and null == false is false, so it
                    // fails the first tier.
                    var doorCallAccount =
                        _accountManager.Accounts
                            .FirstOrDefault(a =>
                                a.IsActive && a.Features?.Contains(Feature.FeatureIntercom) == true &&
                                loggedInAccounts.FirstOrDefault(x => x.Equals(a))?.LastStatus
                                    .HasFlag(AccountStatus.ApiOffline) == false) ??
                        _accountManager.Accounts
                            .FirstOrDefault(a =>
                                a.IsActive && a.Features?.Contains(Feature.FeatureIntercom) == true &&
                                loggedInAccounts.Contains(a)) ??
                        _accountManager.Accounts
                            .FirstOrDefault(a =>
                                a.IsActive && a.Features?.Contains(Feature.FeatureIntercom) == true);

                    // Runs before WhereNotNull, so it also runs for lists that yield no account;
                    // cleared clients make RefreshSip and CheckAccountStatus treat those accounts
                    // as having no client.
                    foreach (var account in ActiveAccounts.Value)
                    {
                        // dispose all other sip clients to avoid conflicts in calling
                        if (!account.Equals(doorCallAccount) && account.SipClient != null)
                        {
                            account.SipClient?.Dispose();
                            ((Account) account).SipClient = null;
                        }
                    }

                    return doorCallAccount;
                })
                .WhereNotNull()
                .Take(1)
                .SelectMany(RefreshSip);

        /// <summary>
        /// Same three-tier ranking as the door-call account, keyed on the Paketbox feature, without
        /// SIP handling; completes after the first list that yields an account.
        /// </summary>
        public IObservable<IAccount> GetPaketBoxAccount() =>
            ActiveAccounts
                .Select(loggedInAccounts => _accountManager.Accounts
                    .FirstOrDefault(a =>
                        a.IsActive && a.Features?.Contains(Feature.FeaturePaketbox) == true &&
                        loggedInAccounts.FirstOrDefault(x => x.Equals(a))?.LastStatus
                            .HasFlag(AccountStatus.ApiOffline) == false) ??
                    _accountManager.Accounts
                        .FirstOrDefault(a =>
                            a.IsActive && a.Features?.Contains(Feature.FeaturePaketbox) == true &&
                            loggedInAccounts.Contains(a)) ??
                    _accountManager.Accounts
                        .FirstOrDefault(a =>
                            a.IsActive && a.Features?.Contains(Feature.FeaturePaketbox) == true))
                .WhereNotNull()
                .Take(1);

        /// <summary>
        /// Same ranking for the AlarmPanel feature, which Verify also adds for the forced domain,
        /// for the hard-coded address or in developer mode.
        /// </summary>
        public IObservable<IAccount> GetSmartHomeAccount() =>
            ActiveAccounts
                .Select(loggedInAccounts => _accountManager.Accounts
                    .FirstOrDefault(a =>
                        a.IsActive && a.Features?.Contains(Feature.FeatureAlarmPanel) == true &&
                        loggedInAccounts.FirstOrDefault(x => x.Equals(a))?.LastStatus
                            .HasFlag(AccountStatus.ApiOffline) == false) ??
                    _accountManager.Accounts
                        .FirstOrDefault(a =>
                            a.IsActive && a.Features?.Contains(Feature.FeatureAlarmPanel) == true &&
                            loggedInAccounts.Contains(a)) ??
                    _accountManager.Accounts
                        .FirstOrDefault(a =>
                            a.IsActive && a.Features?.Contains(Feature.FeatureAlarmPanel) == true))
                .WhereNotNull()
                .Take(1);
    }
}
