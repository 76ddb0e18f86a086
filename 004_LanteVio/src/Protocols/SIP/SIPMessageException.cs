/*
 * Exception type for SIP message errors; it carries no message or data of its own.
 */
using System;

namespace LanteVio.Protocols.SIP
{
    public class SIPMessageException : ApplicationException
    {
        public SIPMessageException()
        {
        }
    }
}
