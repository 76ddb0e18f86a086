using System;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// The gateway's REST API did not answer when an account was verified.
    /// </summary>
    public class ApiNotAvailableException : Exception
    {
    }

    /// <summary>
    /// The gateway answered, but its SIP service did not.
    /// </summary>
    public class SipApiNotAvailableException : Exception
    {
    }

    /// <summary>
    /// The gateway answered, but its parcel box service did not.
    /// </summary>
    public class PacketBoxApiNotAvailableException : Exception
    {
    }
}
