/*
 * Builds a SIP client for login from host, port, credentials and guid.
 */
using System.Security;
using quadaRa.Core.Services.Sip;

namespace quadaRa.Core.Delegates
{
    public delegate ISipClient LoginSipClientFactory(string hostname, int port, string username, SecureString password, string guid);
}
