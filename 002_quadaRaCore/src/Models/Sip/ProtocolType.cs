namespace quadaRa.Core.Models.Sip
{
    /// <summary>
    /// Transport Layer Protocol
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// Tcp is 0, so an unset value means TCP.
        /// </summary>
        Tcp = 0,
        Udp = 1,
    }
}
