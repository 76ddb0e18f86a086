/*
 * Resolves host names to IP address strings with the system DNS and leaves input that already
 * parses as an IP address unchanged. Resolving the host's own address is left to derived classes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Network;

namespace quadaRa.Shared.Native.Services.Network
{
    public abstract class BaseIpAddressResolver : IIpAddressResolver
    {
        protected readonly ILogger Logger;

		public abstract string ResolveHostIpAddress();

		public BaseIpAddressResolver(ILogger logger)
		{
			Logger = logger;
		}

        public string ResolveIpAddress(string domain)
        {
            return !IPAddress.TryParse(domain, out _)
                    ? Dns.GetHostAddresses(domain)?.FirstOrDefault()?.ToString() ?? domain
                    : domain;
        }

        /// <summary>
        /// This is an iterator, so nothing runs, including the DNS query, until the result is
        /// enumerated. A SocketException or an empty address list yields an empty sequence and logs
        /// an error instead of throwing.
        /// </summary>
        public IEnumerable<string> ResolveIPAddresses(string hostNameOrAddress)
        {
            if (!IPAddress.TryParse(hostNameOrAddress, out var ip))
            {
                IPHostEntry entry;
                try
                {
                    entry = Dns.GetHostEntry(hostNameOrAddress);
                }
                catch (SocketException)
                {
                    entry = null;
                }
                var jds = entry?.AddressList;
                if (jds != null && jds.Length > 0)
                {
                    foreach (var address in jds)
                    {
                        yield return address.ToString();
                    }
                }
                else
                {
                    Logger.Log($"Could not resolve domain '{hostNameOrAddress}'", LogLevel.Error, nameof(ResolveIPAddresses));
                }
            }
            else
            {
                yield return ip.ToString();
            }
        }
    }
}
