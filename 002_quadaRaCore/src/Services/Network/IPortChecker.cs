/*
 * Declares a search for an open port for a given protocol type, returning the port number.
 */
using quadaRa.Core.Models.Sip;

namespace quadaRa.Core.Services.Network
{
    public interface IPortChecker
    {
        int CheckForOpenPort(ProtocolType protocolType, int startPort = -1);
    }
}
