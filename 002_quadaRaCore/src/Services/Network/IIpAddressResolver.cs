/*
 * Declares name resolution: one address for a domain, all addresses for a host name or address,
 * and one address that takes no input.
 */
using System.Collections.Generic;

namespace quadaRa.Core.Services.Network
{
    public interface IIpAddressResolver
    {
        string ResolveIpAddress(string domain);
        IEnumerable<string> ResolveIPAddresses(string hostNameOrAddress);
        string ResolveHostIpAddress();
    }
}
