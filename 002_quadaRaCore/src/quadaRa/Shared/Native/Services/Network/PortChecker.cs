/*
 * Finds a free local port by binding a socket to successive port numbers until a bind succeeds.
 * CheckForOpenPort converts the SIP protocol to a socket protocol and passes on the caller's start
 * port or the default of 30000. ProbeForOpenPort does the search, preferring even ports, and
 * releases the socket before returning. The port is therefore only known to have been free at that
 * moment. A result of -1 means no port was found.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using quadaRa.Core.Services.Network;

namespace quadaRa.Shared.Native.Services.Network
{
    public class PortChecker : IPortChecker
    {
        public int CheckForOpenPort(Core.Models.Sip.ProtocolType protocolType, int startPort = -1)
        {
            // -1 marks that no start port was given, so the probe then starts at 30000.
            if (startPort != -1)
            {
                return ProbeForOpenPort(protocolType.ToNetProtocolType(), startPort);
            }
            return ProbeForOpenPort(protocolType.ToNetProtocolType());
        }

        private static int ProbeForOpenPort(ProtocolType type, int start = 30000, bool even = true, IPAddress localIp = null)
        {
            if (localIp == null)
            {
                // The overload called here returns IPAddress.None in the shown code, so that
                // address is used when no local IP is passed.
                localIp = GetFirstUnicastIPAddress(AddressFamily.InterNetwork);
            }
            Socket s = null;
            while (start <= 65535)
            {
                try
                {
                    if (type == ProtocolType.Tcp)
                    {
                        s = new Socket(localIp.AddressFamily, SocketType.Stream, type);
                        DisableAddressReuse(s);
                        s.Bind(new IPEndPoint(localIp, start));
                        break;
                    }
                    else if (type == ProtocolType.Udp)
                    {
                        s = new Socket(localIp.AddressFamily, SocketType.Dgram, type);
                        DisableAddressReuse(s);
                        s.Bind(new IPEndPoint(localIp, start));
                        break;
                    }
                    else
                    {
                        // Only TCP and UDP are probed; any other protocol returns -1 at once.
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    // Only "address already in use" moves the search to the next port; any other
                    // error ends it with -1.
                    if (e is SocketException && ((SocketException)e).SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        if (s != null)
                        {
                            s.Dispose();
                        }
                        start++;
                        if (start > 65535)
                        {
                            start = -1;
                            break;
                        }
                        // When even ports are wanted, an odd candidate is raised once more.
                        // Example: if 30000 is busy, 30001 is odd, so 30002 is tried next. Port
                        // 65535 is still tried because no higher port exists. The start port
                        // itself is tried as given even when odd, since parity is only checked
                        // after a failure.
                        if (even)
                        {
                            if (IsOdd(ref start))
                            {
                                if (start < 65535)
                                {
                                    start++;
                                }
                            }
                        }
                    }
                    else
                    {
                        start = -1;
                        break;
                    }

                }
            }

            // After a successful bind the socket is disposed as well, which releases the port
            // before its number is returned.
            if (s != null)
            {
                s.Dispose();
            }
            return start;
        }

        public static bool IsOdd(ref int x)
        {
            // Tests the lowest bit, which also holds for negative values in two's complement; the
            // ref parameter is only read.
            return (1 == (x & 1));
        }

        private static void DisableAddressReuse(Socket socket, bool exclusiveAddressUse = true)
        {
            socket.ExclusiveAddressUse = exclusiveAddressUse;
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, false);
        }

        private static IPAddress GetFirstUnicastIPAddress(AddressFamily addressFamily)
        {
            return GetFirstUnicastIPAddress(addressFamily, out _);
        }

        private static IPAddress GetFirstUnicastIPAddress(AddressFamily addressFamily, out NetworkInterface networkInterface)
        {
            networkInterface = null;
            return IPAddress.None;
        }

        public static IPAddress GetFirstUnicastIPAddress(NetworkInterface networkInterface, AddressFamily addressFamily)
        {
            // A missing or inactive interface yields IPAddress.None, as does finding no fitting
            // address. An interface without IP properties yields null instead.
            if (networkInterface == null || networkInterface.OperationalStatus != OperationalStatus.Up)
            {
                return IPAddress.None;
            }
            var properties = networkInterface.GetIPProperties();
            if (properties == null)
            {
                return null;
            }
            var uicas = properties.UnicastAddresses;
            for (int i = 0; i < uicas.Count; ++i)
            {
                IPAddress address = uicas[i].Address;
                // Broadcast and the IPv4 and IPv6 any-addresses are skipped, and the first
                // remaining address of the requested family is returned.
                if (!address.Equals(IPAddress.Broadcast) && !address.Equals(IPAddress.IPv6Any) && !address.Equals(IPAddress.Any) && address.AddressFamily == addressFamily)
                {
                    return address;
                }
            }
            return IPAddress.None;
        }
	}
}
