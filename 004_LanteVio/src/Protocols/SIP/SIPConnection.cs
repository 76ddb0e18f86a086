/*
 * Wraps a connected TcpClient and puts a SIP reader and a SIP writer over the same stream. When
 * encryption is requested, that stream is first wrapped in TLS as a client.
 */
using System.Net.Sockets;
using System.Net.Security;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace LanteVio.Protocols.SIP
{
    public class SIPConnection
    {
        private readonly TcpClient _Client;

        private readonly SIPStreamReader _SipReader;

        private readonly SIPStreamWriter _SipWriter;

        public TcpClient Client
        {
            get { return _Client; }
        }

        public SIPStreamReader SipReader
        {
            get { return _SipReader; }
        }

        public SIPStreamWriter SipWriter
        {
            get { return _SipWriter; }
        }

        public SIPConnection(TcpClient client, bool encrypted = false, string targetHost = null)
        {
            Stream stream = client.GetStream();
            if (encrypted)
            {
                SslStream sslSteam = new SslStream(stream, false);
                // The TLS handshake runs synchronously against targetHost before the reader and
                // writer exist, so a failed handshake throws out of the constructor.
                sslSteam.AuthenticateAsClient(targetHost);
                stream = sslSteam;
            }
            _Client = client;
            _SipWriter = new SIPStreamWriter(stream);
            _SipReader = new SIPStreamReader(stream, 4096);
        }
    }
}
