/*
 * An outgoing call that can cancel its pending INVITE by sending a CANCEL with the INVITE's To,
 * From, Via, Call-ID and CSeq number.
 */
using System.Collections.Generic;

namespace LanteVio.Protocols.SIP
{
    public class SIPCallOutgoing : SIPCall
    {
        internal SIPCallOutgoing(SIPMessage inviteMessage, SIPClient.SendMessageDelegate sendMessage, SIPRequestBuilder requestBuilder)
            : base(inviteMessage, sendMessage, requestBuilder)
        {
        }
        public void CancelCall()
        {
            SIPMessage message = null;
            message = BuildRequest(SIPMessage.SIPCommand.Cancel);
            message.Contact = null;
            message.To = _InviteMessage.To;
            message.From = _InviteMessage.From;
            // The Via list is copied so the CANCEL doesn't share a list object with the INVITE.
            message.Via = new List<string>(_InviteMessage.Via);
            message.CallID = CallID;
            // Example: an INVITE with CSeq number 5 gives "5 CANCEL".
            message.CSeq = _InviteMessage.CSeqID + " CANCEL";

            Send(message);
        }
    }
}
