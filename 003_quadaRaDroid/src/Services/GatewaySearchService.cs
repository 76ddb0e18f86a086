using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using quadaRa.Core.Model.Ssdp;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Network;
using quadaRa.Core.Services.Ssdp;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// SSDP search on the phone's own network interface: each search sends an M-SEARCH, each
    /// answer's LOCATION is fetched once, and devices whose description names the manufacturer
    /// are reported with the host of that description as their domain; a description on another
    /// port than its scheme's gives scheme, host and port, since a domain with a port alone is
    /// reached over HTTPS.
    /// </summary>
    public class GatewaySearchService : BaseGatewaySearchService
    {
        private const int SsdpPort = 1900;
        private static readonly IPAddress SsdpMulticastAddress = IPAddress.Parse("239.255.255.250");
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        private readonly IIpAddressResolver _ipAddressResolver;
        private readonly HashSet<string> _fetchedLocations = new HashSet<string>();
        private Socket _socket;
        private IPEndPoint _searchTarget;

        public GatewaySearchService(ILogger logger, IIpAddressResolver ipAddressResolver) : base(logger)
        {
            _ipAddressResolver = ipAddressResolver;
        }

        protected override void StartSocket()
        {
            var ownAddress = IPAddress.Parse(_ipAddressResolver.ResolveHostIpAddress());
            // The search leaves through the phone's own interface only. The loopback interface
            // carries no multicast and reaches no host but this one, so there the search goes to
            // this host's SSDP port.
            _searchTarget = new IPEndPoint(IPAddress.IsLoopback(ownAddress) ? ownAddress : SsdpMulticastAddress, SsdpPort);

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
            {
                ReceiveTimeout = UdpTimeoutInMilliseconds
            };
            socket.Bind(new IPEndPoint(ownAddress, 0));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, ownAddress.GetAddressBytes());
            lock (_fetchedLocations)
            {
                _fetchedLocations.Clear();
            }
            _socket = socket;
            new Thread(() => ReceiveAnswers(socket)) { IsBackground = true, Name = "SSDP" }.Start();
        }

        protected override void StopSocket()
        {
            var socket = _socket;
            _socket = null;
            socket?.Close();
        }

        protected override void SearchGateway()
        {
            var search = Encoding.ASCII.GetBytes(SsdpSearchString);
            try
            {
                _socket?.SendTo(search, _searchTarget);
            }
            catch (ObjectDisposedException)
            {
                // StopSocket closed the socket during this search.
            }
            catch (SocketException e)
            {
                Logger.Log($"SSDP search not sent: {e.SocketErrorCode}", LogLevel.Warning, category: LogCategory.Network);
            }
        }

        /// <summary>
        /// Runs until StopSocket closes the socket; the receive timeout lets it notice that.
        /// </summary>
        private void ReceiveAnswers(Socket socket)
        {
            var buffer = new byte[ReceiveBufferLength];
            while (socket == _socket)
            {
                int length;
                try
                {
                    length = socket.Receive(buffer);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                {
                    continue;
                }
                catch (Exception) when (socket != _socket)
                {
                    return;
                }

                var location = GetHeader(Encoding.ASCII.GetString(buffer, 0, length), "LOCATION");
                bool isNew;
                lock (_fetchedLocations)
                {
                    isNew = location != null && _fetchedLocations.Add(location);
                }
                if (isNew)
                {
                    _ = FetchDescription(location);
                }
            }
        }

        private async Task FetchDescription(string location)
        {
            try
            {
                var description = new XmlDocument();
                description.LoadXml(await HttpClient.GetStringAsync(location));

                var manufacturer = GetElementsValue(description, "manufacturer");
                if (manufacturer.IndexOf(ManufacturerString, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return;
                }

                var subject = GatewayFoundSubject;
                if (subject != null && !subject.IsDisposed)
                {
                    subject.OnNext(new SsdpItem
                    {
                        DeviceType = GetElementsValue(description, "deviceType"),
                        FriendlyName = GetElementsValue(description, "friendlyName"),
                        Manufacturer = manufacturer,
                        ManufacturerUrl = GetElementsValue(description, "manufacturerURL"),
                        ModelDescription = GetElementsValue(description, "modelDescription"),
                        ModelName = GetElementsValue(description, "modelName"),
                        ModelNumber = GetElementsValue(description, "modelNumber"),
                        ModelUrl = GetElementsValue(description, "modelURL"),
                        PresentationUrl = GetElementsValue(description, "presentationURL"),
                        SerialNumber = GetElementsValue(description, "serialNumber"),
                        Domain = new Uri(location).IsDefaultPort ? new Uri(location).Host : new Uri(location).GetLeftPart(UriPartial.Authority)
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Log($"could not read the device description at {location}: {e.Message}", LogLevel.Warning, category: LogCategory.Network);
            }
        }

        /// <summary>
        /// The value of the named header of an SSDP answer, or null when it has none.
        /// </summary>
        private static string GetHeader(string answer, string name)
        {
            foreach (var line in answer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(colon + 1).Trim();
                }
            }

            return null;
        }
    }
}
