/*
 * Wraps a LanteVio SIPClient so the app can use it through ISipClient, passing settings straight
 * through and exposing the inner client's events as Rx observables. The constructor builds the
 * inner client, sends its log callback into the app logger, and feeds its status-change events on
 * the task pool into a reactive property. Event observables are built fresh on each property
 * access, so each subscriber attaches its own handler to the inner client and removes it on
 * unsubscribe. Dispose runs once: it disposes the base first, then disables and disposes the inner
 * client.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using MvvmCross;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;
using Status = LanteVio.Protocols.SIP.SIPClient.Status;
using LoggerLogLevel = quadaRa.Core.Models.Logger.LogLevel;

namespace quadaRa.Core.Services.Sip
{
    public class SipClient : Disposer, ISipClient
    {
        private readonly SIPClient _sipClient;
        private ILogger _logger;
        private volatile bool _isDisposed;
        /// <summary>
        /// Holds the latest status raised by the inner client; reads NotRegistered until the first
        /// change arrives.
        /// </summary>
        private readonly ReactiveProperty<Status> _currentStatus = new ReactiveProperty<Status>(Status.NotRegistered, false);

        private ILogger Logger
        {
            get
            {
                // Resolved lazily on first log, so the IoC container need not provide ILogger when
                // the client is constructed.
                return _logger ?? (_logger = Mvx.IoCProvider.Resolve<ILogger>());
            }
        }

        public SipClient(string hostname, int port, string username, SecureString password, string guid = null)
        {
            // The password is turned into a plain string for the inner client. The last argument
            // enables the secure transport only when the port equals Constants.SslSipPort.
            // LogLevels.ALL sends every message to Log, which maps the levels.
            _sipClient = new SIPClient(hostname, port, username, password.AsString(), guid, (message, level) => { Log((message, level)); }, SIPEvents.LogLevels.ALL, (IPAddress)null, port == Constants.SslSipPort);
            // ObserveOn(Schedulers.TaskPool) means _currentStatus is set on a task-pool thread,
            // not on the thread raising the event. The subscription is tied to this instance via
            // DependsOn.
            Observable.FromEvent<SIPClient.OnStatusChangedDelegate, Status>(h => status => h(status), h => _sipClient.OnStatusChange += h, h => _sipClient.OnStatusChange -= h).ObserveOn(Schedulers.TaskPool)
                .Subscribe(status => _currentStatus.Value = status)
                .DependsOn(this);
            SipPort = port;
        }

        public string LocalAddress => _sipClient.LocalEndPoint.Address.ToString();

        /// <summary>
        /// Write-only: it only forwards the flag to the inner client.
        /// </summary>
        public bool Enabled
        {
            set
            {
                _sipClient.Enabled = value;
            }
        }

        public int Expire
        {
            get
            {
                return _sipClient.Expire;
            }
            set
            {
                _sipClient.Expire = value;
            }
        }

        public int OpenCallCount => _sipClient.OpenCallCount;

        public int OpenMessageCount => _sipClient.OpenMessageCount;

        public string SipID => _sipClient.SipID;

        public int SipPort { get; private set; }

        public IReadOnlyReactiveProperty<Status> CurrentStatus => _currentStatus;

        public SIPEvents.LogLevels LogLevel
        {
            get
            {
                return _sipClient.LogLevel;
            }
            set
            {
                _sipClient.LogLevel = value;
            }
        }

        /// <summary>
        /// Each property access returns a new observable; the handler is added to the inner client
        /// on subscribe and removed when that subscription is disposed.
        /// </summary>
        public IObservable<(SIPCallOutgoing call, SDPPacket sdp)> OnAccept => Observable.FromEvent<SIPEvents.SipAcceptDelegate, (SIPCallOutgoing call, SDPPacket sdp)>(h => (call, sdp) => h((call, sdp)), h => _sipClient.OnAccept += h, h => _sipClient.OnAccept -= h);

        public IObservable<(SIPCall call, string key, int duration)> OnDtmf => Observable.FromEvent<SIPEvents.SipDtmfDelegate, (SIPCall call, string key, int duration)>(h => (call, key, duration) => h((call, key, duration)), h => _sipClient.OnDtmf += h, h => _sipClient.OnDtmf -= h);

        public IObservable<(SIPCall call, SDPPacket sdp)> OnEarlyMedia => Observable.FromEvent<SIPEvents.SipEarlyMediaDelegate, (SIPCall call, SDPPacket sdp)>(h => (call, sdp) => h((call, sdp)), h => _sipClient.OnEarlyMedia += h, h => _sipClient.OnEarlyMedia -= h);

        public IObservable<(SIPCall call, SIPStatus status, SIPEvents.EndReason endReason)> OnEnd => Observable.FromEvent<SIPEvents.SipEndDelegate, (SIPCall, SIPStatus, SIPEvents.EndReason)>(h => (call, status, endReason) => h((call, status, endReason)), h => _sipClient.OnEnd += h, h => _sipClient.OnEnd -= h);

        public IObservable<(SIPCall call, string contentType, string body)> OnInfo => Observable.FromEvent<SIPEvents.SipInfoDelegate, (SIPCall call, string contentType, string body)>(h => (call, contentType, body) => h((call, contentType, body)), h => _sipClient.OnInfo += h, h => _sipClient.OnInfo -= h);

        /// <summary>
        /// The invite delegate returns a value, so the wrapper forwards the pair and then returns
        /// null.
        /// </summary>
        public IObservable<(SIPCallIncomming call, SDPPacket sdp)> OnInvite => Observable.FromEvent<SIPEvents.SipInviteDelegate, (SIPCallIncomming call, SDPPacket sdp)>(h => (SIPCallIncomming call, SDPPacket sdp) => { h((call, sdp)); return null; }, h => _sipClient.OnInvite += h, h => _sipClient.OnInvite -= h);

        public IObservable<(SIPCallIncomming call, SDPPacket sdp)> OnReInvite => Observable.FromEvent<SIPEvents.SipReInviteDelegate, (SIPCallIncomming call, SDPPacket sdp)>(h => (SIPCallIncomming call, SDPPacket sdp) => { h((call, sdp)); return null; }, h => _sipClient.OnReInvite += h, h => _sipClient.OnReInvite -= h);

        public IObservable<(string log, SIPEvents.LogLevels level)> OnLog => Observable.FromEvent<SIPEvents.LogDelegate, (string log, SIPEvents.LogLevels level)>(h => (message, level) => h((message, level)), h => _sipClient.OnLog += h, h => _sipClient.OnLog -= h);
        public IObservable<(SIPCall call, string text)> OnTextMessage => Observable.FromEvent<SIPEvents.SipMessageDelegate, (SIPCall call, string text)>(h => (call, text) => h((call, text)), h => _sipClient.OnTextMessage += h, h => _sipClient.OnTextMessage -= h);

        public SIPCallOutgoing Invite(string name, SDPPacket sdp)
        {
            return _sipClient.Invite(name, sdp);
        }

        public Task UnregisterOthers()
        {
            // Runs the synchronous inner call on the thread pool so the caller is not blocked.
            return Task.Run(() => _sipClient.UnregisterOthers());
        }

        private readonly object _gate = new object();

        /// <summary>
        /// The lock lets only the first caller through; later or concurrent calls return at once.
        /// Base disposal runs before the inner client is disabled and disposed.
        /// </summary>
        public override void Dispose()
        {
            lock (_gate)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }

            base.Dispose();

            if (_sipClient != null)
            {
                _sipClient.Enabled = false;
                _sipClient.Dispose();
            }
        }

        private void Log((string log, SIPEvents.LogLevels level) log)
        {
            // Both ALL and any unlisted level map to Debug.
            var logLevel = log.level switch
            {
                SIPEvents.LogLevels.ALL   => LoggerLogLevel.Debug,
                SIPEvents.LogLevels.ERROR => LoggerLogLevel.Error,
                SIPEvents.LogLevels.INFO  => LoggerLogLevel.Info,
                SIPEvents.LogLevels.WARN  => LoggerLogLevel.Warning,
                _                         => LoggerLogLevel.Debug
            };
            // Each line is prefixed with the hash code cast to uint, so lines from separate
            // instances can be told apart and the number never prints negative; for example, a
            // hash of -1 prints as 4294967295.
            Logger.Log($"[{nameof(SipClient)} #{(uint)GetHashCode()}] -> {log.log}", logLevel, category: LogCategory.SipInfo);
        }
    }
}
