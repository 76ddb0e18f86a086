namespace quadaRa.Core.Models.Sip
{
    /// <summary>
    /// State of the sip call.
    /// </summary>
    public enum SipCallState
    {
        /// <summary>
        /// Init is 0, so a default state is Init, and GatewayBusy comes after Closed.
        /// </summary>
        Init,
        Progress,
        EarlyMedia,
        Established,
        Closed,
        GatewayBusy
    }
}
