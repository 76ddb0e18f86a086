/*
 * Lets the receiver of an incoming INVITE reject it. Each method marks the call finished, builds a
 * Busy Here or Declined response to the stored INVITE and sends it.
 */
using LanteVio.Protocols.SDP;

namespace LanteVio.Protocols.SIP
{
    public class SIPCallIncomming : SIPCall
    {
        internal SIPCallIncomming(SIPMessage inviteMessage, SIPClient.SendMessageDelegate sendMessage, SIPRequestBuilder requestBuilder) : base(inviteMessage, sendMessage, requestBuilder)
        {
        }

        public void BusyHere()
        {
            IsFinished = true;
            Send(_RequestBuilder.BuildResponseTo(_InviteMessage, SIPStatus.BusyHere));
        }

        public void Declined()
        {
            IsFinished = true;
            Send(_RequestBuilder.BuildResponseTo(_InviteMessage, SIPStatus.Declined));
        }
    }
}
