/*
 * Acts as the SIP server on a loopback TCP listener to check that an incoming call reaches the
 * app. The app's SipService logs in and sends a REGISTER, and the test answers 200 OK and waits
 * until the client's status is Registered. It then sends an INVITE carrying an SDP offer and
 * expects a 100 response back. Last, it checks that SipIncomingCallService reported the call with
 * its Call-ID and SDP. Read parses each message from the app, skipping any body by its
 * Content-Length.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using LanteVio.Protocols.SIP;
using quadaRa.Core.Models.Sip;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Sip;
using Xunit;

namespace quadaRa.Tests.Core
{
    [Collection("Core")]
    public class SipIncomingCallTests
    {
        /// <summary>
        /// The SDP offer has an audio and a video stream; the test checks that the video line
        /// reaches the reported call. It is plain ASCII, so its Length in characters equals the
        /// Content-Length in bytes.
        /// </summary>
        private const string Offer = "v=0\r\no=door 1 1 IN IP4 127.0.0.1\r\ns=call\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n"
            + "m=audio 7078 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\nm=video 5550 RTP/AVP 99\r\na=rtpmap:99 H264/90000\r\n";

        /// <summary>Reads one SIP message (start line and headers; no body is expected from the app).</summary>
        private static (string Start, string[] Headers) Read(StreamReader reader)
        {
            // Headers end at the first empty line; a null at the end of the stream also stops the
            // loop.
            string start = reader.ReadLine(), line;
            var headers = new System.Collections.Generic.List<string>();
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                headers.Add(line);
            // Substring(15) skips the 15 characters of "Content-Length:". With no such header,
            // FirstOrDefault gives 0 and nothing is skipped.
            var length = headers.Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(h => int.Parse(h.Substring(15).Trim())).FirstOrDefault();
            for (var i = 0; i < length; i++)
                reader.Read();
            return (start, headers.ToArray());
        }

        [Fact]
        public void RegisteredClientReportsAnIncomingInvite()
        {
            CoreTestSetup.Register();
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint at
            // login.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var sipService = new SipService(CoreTestSetup.Logger);
            var incomingCalls = new SipIncomingCallService(CoreTestSetup.Logger, sipService, null);
            ISipIncomingCall received = null;
            // The subscription exists before login, so a call reported early is not missed.
            using var subscription = incomingCalls.OnReceiveIncomingCall.Subscribe(call => received = call);

            // The listener is already started, so the app's connection waits in its backlog until
            // AcceptTcpClientAsync below picks it up.
            var client = sipService.Login("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "app", "secret".AsSecureString(), "guid-1").Wait();
            try
            {
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(5000), "the app did not connect");
                using var peer = accept.Result;
                // The timeout makes a missing message fail the read instead of blocking the test.
                peer.ReceiveTimeout = 5000;
                var reader = new StreamReader(peer.GetStream(), Encoding.UTF8);
                var stream = peer.GetStream();
                void Write(string text) => stream.Write(Encoding.UTF8.GetBytes(text));

                var register = Read(reader);
                Assert.StartsWith("REGISTER ", register.Start);
                // Via, From, Call-ID and CSeq are echoed unchanged, and To gets a tag, as a SIP
                // response to the REGISTER needs.
                var copied = register.Headers.Where(h => new[] { "Via:", "From:", "Call-ID:", "CSeq:" }.Any(h.StartsWith));
                var to = register.Headers.First(h => h.StartsWith("To:"));
                Write($"SIP/2.0 200 OK\r\n{string.Concat(copied.Select(h => h + "\r\n"))}{to};tag=r1\r\nExpires: 3600\r\nContent-Length: 0\r\n\r\n");
                // Waits up to 5 seconds for the client to report Registered before the call is
                // sent.
                Assert.True(SpinWait.SpinUntil(() => sipService.OnStatusChanged.Value == SIPClient.Status.Registered, 5000));

                Write("INVITE sip:app@127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/TCP 127.0.0.1:5060;branch=z9hG4bK42\r\nFrom: <sip:door@127.0.0.1>;tag=d1\r\n"
                    + "To: <sip:app@127.0.0.1>\r\nCall-ID: door-call-1\r\nCSeq: 1 INVITE\r\nContact: <sip:door@127.0.0.1:5060;transport=tcp>\r\n"
                    + $"Content-Type: application/sdp\r\nContent-Length: {Offer.Length}\r\n\r\n{Offer}");
                // The app answers the INVITE with a 100 first; the listener reads that reply
                // before checking the call.
                Assert.StartsWith("SIP/2.0 100 ", Read(reader).Start);

                Assert.True(SpinWait.SpinUntil(() => received != null, 5000), "no incoming call was reported");
                Assert.Equal("door-call-1", received.CallID);
                Assert.Contains("m=video 5550", received.Sdp);
            }
            finally
            {
                // Logout and Stop run even when an assert fails, so the client and the port are
                // released.
                sipService.Logout(client);
                listener.Stop();
            }
        }
    }
}
