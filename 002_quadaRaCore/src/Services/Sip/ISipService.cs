/*
 * Declares SIP access built around per-registration clients. Login yields an ISipClient from host,
 * port, user, password and guid, and Logout ends it. Invite and the SDP builders act on a given
 * client. Several events expose call objects such as ISipIncomingCall or ISipOutgoingCall instead
 * of raw SIP call and SDP pairs. The SDP methods take optional local audio and video ports, and
 * deleteAudio defaults to false.
 */
using quadaRa.Core.Common;
using quadaRa.Core.Models.Sip;
using System;
using System.Security;
using LanteVio.Protocols.SIP;
using LanteVio.Protocols.SDP;

namespace quadaRa.Core.Services.Sip
{
    public interface ISipService
    {
        IReadOnlyReactiveProperty<SIPClient.Status> OnStatusChanged { get; }
        IObservable<ISipOutgoingCall> OnAccept { get; }
        IObservable<(SIPCall call, string key, int duration)> OnDtmf { get; }
        IObservable<(SIPCall call, SDPPacket sdp)> OnEarlyMedia { get; }
        IObservable<(ISipCall sipCall, SIPStatus status, SIPEvents.EndReason endReason)> OnEnd { get; }
        IObservable<(SIPCall call, string contentType, string body)> OnInfo { get; }
        IObservable<ISipIncomingCall> OnInvite { get; }
        IObservable<ISipIncomingCall> OnReInvite { get; }

        IObservable<(string log, SIPEvents.LogLevels level)> OnLog { get; }

        IObservable<ISipClient> Login(string hostname, int port, string username, SecureString password, string guid);
        void Logout(ISipClient client);

        ISipOutgoingCall Invite(ISipClient client, string remoteName, string localName, int? localAudioPort, int? localVideoPort, bool deleteAudio = false);
        SDPPacket GenerateAnswerSdp(ISipClient client, SDPPacket sdp, int? localAudioPort, int? localVideoPort, bool deleteAudio = false);
        /// <summary>
        /// Unlike the answer SDP, the early media SDP takes only a video port and has no
        /// deleteAudio option.
        /// </summary>
        SDPPacket GenerateEarlyMediaSdp(ISipClient client, SDPPacket callSdp, int? localVideoPort);
    }
}
