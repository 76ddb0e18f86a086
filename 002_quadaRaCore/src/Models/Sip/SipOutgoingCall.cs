/*
 * Wraps an outgoing library call and keeps its own typed reference so EndCall can forward to it;
 * identity and description come from the SipCall base.
 */
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;

namespace quadaRa.Core.Models.Sip
{
    public class SipOutgoingCall : SipCall, ISipOutgoingCall
    {
        private readonly SIPCallOutgoing _sipCall;

        public SipOutgoingCall(SIPCallOutgoing sipCall, SDPPacket sdp) : base(sipCall, sdp)
        {
            _sipCall = sipCall;
        }

        public void EndCall()
        {
            _sipCall.EndCall();
        }
    }
}
