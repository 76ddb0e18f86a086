/*
 * Defines why a call ended and one SIP registration. The registration exposes its status, address,
 * port and id, counts of open calls and messages, and observables for invites, re-invites,
 * accepts, early media, DTMF, INFO, text, logs and call ends. Invite starts an outgoing call to a
 * name with an SDP packet. As an IDisposer, it also accepts other disposables to release with it.
 */
using quadaRa.Core.Common;
using quadaRa.Core.Utils;
using System;
using LanteVio.Protocols.SIP;
using LanteVio.Protocols.SDP;

namespace quadaRa.Core.Services.Sip
{
    /// <summary>
    /// RemoteHangup and EndByGateway share one value. A switch therefore cannot list both as
    /// separate cases, and a stored value cannot tell the two apart.
    /// </summary>
    public enum CallEndReason
    {
        Ignored,
        Hangup,
        EndByGateway,
        CallAlreadyTaken,
        LostConnection,
        FailedToAnswer,
        /// <summary>
        /// A normal end by the far side: the same as EndByGateway.
        /// </summary>
        RemoteHangup = EndByGateway,
    }
    public interface ISipClient : IDisposer
    {
        /// <summary>
        /// Enabled can only be set; it cannot be read back.
        /// </summary>
        bool Enabled { set; }
        int Expire { get; set; }
        int OpenCallCount { get; }
        int OpenMessageCount { get; }
        string LocalAddress { get; }
        string SipID { get; }
        int SipPort { get; }
        IReadOnlyReactiveProperty<SIPClient.Status> CurrentStatus { get; }
        SIPEvents.LogLevels LogLevel { get; set; }

        IObservable<(SIPCallOutgoing call, SDPPacket sdp)> OnAccept { get; }
        IObservable<(SIPCall call, string key, int duration)> OnDtmf { get; }
        IObservable<(SIPCall call, SDPPacket sdp)> OnEarlyMedia { get; }
        IObservable<(SIPCall call, SIPStatus status, SIPEvents.EndReason endReason)> OnEnd { get; }
        IObservable<(SIPCall call, string contentType, string body)> OnInfo { get; }
        IObservable<(SIPCallIncomming call, SDPPacket sdp)> OnInvite { get; }
        IObservable<(SIPCallIncomming call, SDPPacket sdp)> OnReInvite { get; }
        IObservable<(string log, SIPEvents.LogLevels level)> OnLog { get; }
        IObservable<(SIPCall call, string text)> OnTextMessage { get; }

        SIPCallOutgoing Invite(string name, SDPPacket sdp);
        System.Threading.Tasks.Task UnregisterOthers();
    }
}
