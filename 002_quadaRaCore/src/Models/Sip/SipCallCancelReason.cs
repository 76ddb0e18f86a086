/*
 * Why a SIP call ended: an error, the gateway, or the user.
 */
namespace quadaRa.Core.Models.Sip
{
    public enum SipCallCancelReason
    {
        Error,
        FinishedByGatway,
        FinishedByUser
    }
}
