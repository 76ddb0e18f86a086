// Stand-in for the gateway device's SSDP responder: listens on UDP 127.0.0.1:<SsdpPort> (joining
// 239.255.255.250 on the loopback interface where the system allows it) and answers each M-SEARCH
// with a LOCATION of http://127.0.0.1:<HttpPort>/description.xml, the UPnP device description
// that names the manufacturer the app's search keeps. Answers go to 127.0.0.1 senders only.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Gateway
{
    public class Ssdp
    {
        /// <summary>The manufacturer the app's gateway search keeps (its ManufacturerString).</summary>
        public const string Manufacturer = "meltenex";

        private readonly Settings _settings;
        private UdpClient _socket;

        public Ssdp(Settings settings) => _settings = settings;

        public string Uuid => $"uuid:{new Guid(Encoding.ASCII.GetBytes(_settings.DeviceId.PadRight(16).Substring(0, 16)))}";

        public void Start()
        {
            var socket = _socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Loopback, _settings.SsdpPort));
            try
            {
                socket.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), IPAddress.Loopback);
                socket.MulticastLoopback = true;
            }
            catch (SocketException e)
            {
                Program.Log($"SSDP: no multicast on loopback here ({e.SocketErrorCode}); answering what arrives at 127.0.0.1:{_settings.SsdpPort}");
            }

            new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (socket == _socket)
                {
                    try
                    {
                        var request = Encoding.ASCII.GetString(socket.Receive(ref from));
                        if (!request.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase) || !IPAddress.IsLoopback(from.Address))
                            continue;
                        var st = Header(request, "ST") ?? "ssdp:all";
                        if (st != "ssdp:all" && st != "upnp:rootdevice" && st != Uuid && !st.Contains("device:Basic"))
                            continue;
                        var answer = "HTTP/1.1 200 OK\r\n" +
                                     "CACHE-CONTROL: max-age=1800\r\n" +
                                     "EXT:\r\n" +
                                     $"LOCATION: http://127.0.0.1:{_settings.HttpPort}/description.xml\r\n" +
                                     "SERVER: Linux/1.0 UPnP/1.0 quadaRa-gateway-stand-in/1.0\r\n" +
                                     $"ST: {(st == "ssdp:all" ? "upnp:rootdevice" : st)}\r\n" +
                                     $"USN: {Uuid}::upnp:rootdevice\r\n\r\n";
                        var bytes = Encoding.ASCII.GetBytes(answer);
                        socket.Send(bytes, bytes.Length, from);
                        Program.Log($"SSDP: answered M-SEARCH from {from}");
                    }
                    catch (Exception e)
                    {
                        if (socket != _socket) return; // stopped
                        Program.Log("SSDP: " + e.Message);
                    }
                }
            }) { IsBackground = true, Name = "SSDP" }.Start();
        }

        public void Stop()
        {
            var socket = _socket;
            _socket = null;
            socket?.Close();
        }

        /// <summary>The UPnP device description served at /description.xml.</summary>
        public string Description() =>
            "<?xml version=\"1.0\"?>\r\n" +
            "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">\r\n" +
            "  <specVersion><major>1</major><minor>0</minor></specVersion>\r\n" +
            $"  <URLBase>http://127.0.0.1:{_settings.HttpPort}</URLBase>\r\n" +
            "  <device>\r\n" +
            "    <deviceType>urn:schemas-upnp-org:device:Basic:1</deviceType>\r\n" +
            $"    <friendlyName>{_settings.DeviceName}</friendlyName>\r\n" +
            $"    <manufacturer>{Manufacturer}</manufacturer>\r\n" +
            "    <manufacturerURL>http://127.0.0.1/</manufacturerURL>\r\n" +
            "    <modelDescription>Door intercom gateway</modelDescription>\r\n" +
            $"    <modelName>{_settings.DeviceType}</modelName>\r\n" +
            $"    <modelNumber>{_settings.SoftwareVersion}</modelNumber>\r\n" +
            "    <modelURL>http://127.0.0.1/</modelURL>\r\n" +
            $"    <serialNumber>{_settings.DeviceId}</serialNumber>\r\n" +
            $"    <UDN>{Uuid}</UDN>\r\n" +
            $"    <presentationURL>http://127.0.0.1:{_settings.HttpPort}/</presentationURL>\r\n" +
            "  </device>\r\n" +
            "</root>\r\n";

        private static string Header(string message, string name)
        {
            foreach (var line in message.Split("\r\n"))
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }
    }
}
