/*
 * SIP call contracts: every call has an ID and a remote name. Incoming calls add state, offered
 * SDP, an audio flag, accept and decline observables and actions, early session progress and
 * hang-up. Outgoing calls add SDP and hang-up.
 */
using System;
using System.Reactive;
using LanteVio.Protocols.SDP;

namespace quadaRa.Core.Models.Sip
{
    public interface ISipCall
    {
        string CallID { get; }
        string RemoteContactName { get; }
    }

    public interface ISipIncomingCall : ISipCall
    {
        bool IsActive { get; }
        string Sdp { get; }
        bool HasAudio { get; }

        IObservable<Unit> OnDecline { get; }
        IObservable<Unit> OnAccept { get; }

        void Declined();

        void Accept(SDPPacket sdp);

        void SendSessionProgress(SDPPacket sdp);

        void EndCall();
    }

    public interface ISipOutgoingCall : ISipCall
    {
        string Sdp { get; }

        void EndCall();
    }
}
