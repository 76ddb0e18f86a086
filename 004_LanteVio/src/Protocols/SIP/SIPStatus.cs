namespace LanteVio.Protocols.SIP
{
    /// <summary>
    /// Response codes; SIPMessage.Status casts the number of a status line into this type. Invalid,
    /// None and NoParse are one value: the message is not a response.
    /// </summary>
    public enum SIPStatus
    {
        Invalid = 0,
        None = Invalid,
        NoParse = Invalid,
        Trying = 100,
        DialogEstablishement = 101,
        Ringing = 180,
        SessionProgress = 183,
        Ok = 200,
        OK = Ok,
        Accepted = 202,
        Unauthorized = 401,
        Forbidden = 403,
        ProxyAuthenticationRequired = 407,
        CallLegTransactionDoesNotExist = 481,
        BusyHere = 486,
        RequestTerminated = 487,
        ServiceUnavailable = 503,
        Declined = 603
    }
}
