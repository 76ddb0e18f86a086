/*
 * Declares handling of incoming SIP calls. OnReceiveIncomingCall emits them; StartEarlyMedia takes
 * a token that declines the call, and AcceptIncomingCall takes an observable that signals hangup.
 * Both report a CallEndReason, and LastCallIDReceived holds a call id.
 */
using quadaRa.Core.Models.Sip;
using quadaRa.Core.Services.Api;
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;

namespace quadaRa.Core.Services.Sip
{
    public interface ISipIncomingCallService
    {
        IObservable<ISipIncomingCall> OnReceiveIncomingCall { get; }

        IObservable<CallEndReason> StartEarlyMedia(IAccount account, ISipIncomingCall call, CancellationToken declineToken);
        IObservable<CallEndReason> AcceptIncomingCall(IAccount account, ISipIncomingCall call, IObservable<Unit> onHangup);

        public string LastCallIDReceived { get; set; }
    }
}
