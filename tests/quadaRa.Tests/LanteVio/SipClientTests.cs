/*
 * Unit tests of the LanteVio SIPClient against a scripted peer. Peer listens on a loopback TCP
 * port, accepts the client and reads or writes raw SIP text, so each test asserts the exact order
 * of messages. Register takes a client through the 401 digest challenge to Registered. Ring sends
 * an INVITE and checks the 100 and 180 replies. The tests then follow an incoming call through 200
 * and BYE or through CANCEL and 487, and an outgoing call through 200, ACK and BYE. Reads time out
 * after 5 seconds, so a silent client fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;
using Xunit;

namespace quadaRa.Tests.LanteVio
{
    public class SipClientTests
    {
        /// <summary>A SIP peer on 127.0.0.1 over TCP that reads the client's messages and writes raw text back.</summary>
        private sealed class Peer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which Port reads back from LocalEndpoint
            /// once the listener has started.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private TcpClient _client;
            private StreamReader _reader;
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            /// <summary>
            /// Starting in the constructor makes Port valid before a client is created to connect
            /// to it.
            /// </summary>
            public Peer() { _listener.Start(); }

            public void Accept()
            {
                var accept = _listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(5000), "the client did not connect");
                _client = accept.Result;
                // With ReceiveTimeout set, a read that gets no data for 5 seconds throws instead
                // of blocking the test.
                _client.ReceiveTimeout = 5000;
                // One reader serves the whole connection; it buffers ahead, so every later read
                // must go through it and not through the raw stream.
                _reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
            }

            /// <summary>The start line, the header lines and the body of the next message.</summary>
            public (string Start, List<string> Headers, string Body) Read()
            {
                string start = _reader.ReadLine(), line;
                var headers = new List<string>();
                // Headers end at the first empty line, as in SIP; the body follows.
                while ((line = _reader.ReadLine()) != "")
                    headers.Add(line);
                // Without a Content-Length header the body is taken as empty.
                var body = new char[int.Parse(Header(headers, "Content-Length") ?? "0")];
                // Read may return fewer characters than asked for, so the loop continues until the
                // whole body has arrived.
                for (int read = 0; read < body.Length;)
                    read += _reader.Read(body, read, body.Length - read);
                return (start, headers, new string(body));
            }

            public static string Header(List<string> headers, string name)
            {
                // Splits only at the first ": ", so "Subject: Door call: front" gives "Door call:
                // front"; the match ignores case, and the first matching header wins.
                return headers.Where(x => x.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase)).Select(x => x.Substring(name.Length + 2)).FirstOrDefault();
            }

            public void Write(string message)
            {
                var data = Encoding.UTF8.GetBytes(message);
                _client.GetStream().Write(data, 0, data.Length);
            }

            /// <summary>A response to the request with its Via, From, To (tagged), Call-ID and CSeq.</summary>
            public void Reply((string Start, List<string> Headers, string Body) request, string status, string headers = "", string body = "")
            {
                // To is left out of the copied headers because it is written again below with the
                // peer's tag.
                var copied = request.Headers.Where(x => new[] { "Via:", "From:", "Call-ID:", "CSeq:" }.Any(x.StartsWith));
                // The fixed tag p1 identifies the peer's side of the dialog; the outgoing-call
                // test checks that the client's BYE carries it.
                Write($"SIP/2.0 {status}\r\n{string.Concat(copied.Select(x => x + "\r\n"))}To: {Header(request.Headers, "To")};tag=p1\r\n"
                    + $"{headers}Content-Length: {body.Length}\r\n\r\n{body}");
            }

            public void Dispose()
            {
                // _client is null when Accept never ran.
                _client?.Dispose();
                _listener.Stop();
            }
        }

        private static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        /// <summary>Registers a client with the peer: a 401 digest challenge, then 200 for the right answer.</summary>
        private static SIPClient Register(Peer peer, string realm = "door", string nonce = "4f2a")
        {
            // Enabled is set when the client is created, and the peer then expects that client to
            // connect and send a REGISTER.
            var client = new SIPClient("127.0.0.1", peer.Port, "app", "secret") { Enabled = true };
            try
            {
                peer.Accept();
                var register = peer.Read();
                Assert.StartsWith("REGISTER sip:127.0.0.1 ", register.Start);
                peer.Reply(register, "401 Unauthorized", $"WWW-Authenticate: Digest realm=\"{realm}\", nonce=\"{nonce}\", algorithm=MD5\r\n");

                var authorized = peer.Read();
                string expected = Md5(Md5($"app:{realm}:secret") + $":{nonce}:" + Md5("REGISTER:sip:127.0.0.1"));
                bool valid = Peer.Header(authorized.Headers, "Authorization")?.Contains($"response=\"{expected}\"") == true;
                // A wrong or missing response gets a second 401, so the client never reaches
                // Registered and the caller's assertion fails.
                peer.Reply(authorized, valid ? "200 OK" : "401 Unauthorized");
                // The result of the wait is not checked here; the tests themselves assert the
                // status or go on to exchange messages.
                SpinWait.SpinUntil(() => client.CurrentStatus == SIPClient.Status.Registered, 5000);
                return client;
            }
            catch
            {
                client.Dispose(); // its threads would otherwise keep the test run alive
                throw;
            }
        }

        /// <summary>A quoted realm may hold a space, and a nonce may end in base64 padding.</summary>
        [Theory]
        [InlineData("door", "4f2a")]
        [InlineData("front door", "NGYyYQ==")]
        public void RegistersWithDigestAuthentication(string realm, string nonce)
        {
            using var peer = new Peer();
            using var client = Register(peer, realm, nonce);
            Assert.Equal(SIPClient.Status.Registered, client.CurrentStatus);
        }

        /// <summary>
        /// Shared by the INVITE, CANCEL and BYE of one call: the same Call-ID and the door's From
        /// tag d1, with a To that has no tag yet.
        /// </summary>
        private const string Dialog = "Via: SIP/2.0/TCP 127.0.0.1:5060;branch=z9hG4bK77\r\nFrom: <sip:door@127.0.0.1>;tag=d1\r\nTo: <sip:app@127.0.0.1>\r\nCall-ID: call-1\r\n";

        /// <summary>The peer rings the client, which answers 100 and 180; returns the call that OnInvite gave.</summary>
        private static SIPCallIncomming Ring(Peer peer, SIPClient client, string headers = "")
        {
            SIPCallIncomming call = null;
            // Records the call that OnInvite receives so the test can accept it later.
            client.OnInvite += (incoming, offer) => { call = incoming; return null; };
            peer.Write($"INVITE sip:app@127.0.0.1 SIP/2.0\r\n{Dialog}{headers}CSeq: 1 INVITE\r\nContact: <sip:door@127.0.0.1:5060;transport=tcp>\r\n"
                + $"Content-Type: application/sdp\r\nContent-Length: {SdpAndH264Tests.Offer.Length}\r\n\r\n{SdpAndH264Tests.Offer}");
            Assert.StartsWith("SIP/2.0 100 ", peer.Read().Start);
            var ringing = peer.Read();
            Assert.StartsWith("SIP/2.0 180 ", ringing.Start);
            // The 180 must echo every Via of the INVITE exactly once: one with the plain Dialog,
            // two when the extra hop's Via is added.
            Assert.Equal((Dialog + headers).Split("\r\n").Count(h => h.StartsWith("Via:")), ringing.Headers.Count(h => h.StartsWith("Via:")));
            return call;
        }

        /// <summary>An INVITE through a second hop carries two Via lines; a header value may hold ": ".</summary>
        [Theory]
        [InlineData("Via: SIP/2.0/TCP 127.0.0.1:5070;branch=z9hG4bK78\r\n")]
        [InlineData("Subject: Door call: front\r\n")]
        public void IncomingInviteWithMoreHeadersIsRungWithItsViasOnce(string headers)
        {
            using var peer = new Peer();
            using var client = Register(peer);
            Assert.NotNull(Ring(peer, client, headers));
        }

        [Fact]
        public void IncomingInviteIsRungAnsweredWithSdpAndEndedByBye()
        {
            using var peer = new Peer();
            using var client = Register(peer);
            SIPEvents.EndReason? endReason = null;
            client.OnEnd += (ended, status, reason) => endReason = reason;
            var call = Ring(peer, client);

            // A request is not also taken for a response: the next message is the 200, not a 481.
            call.Accept(SDPPacket.Parse(SdpAndH264Tests.Offer.Replace("7078", "4000")));
            var ok = peer.Read();
            Assert.StartsWith("SIP/2.0 200 ", ok.Start);
            Assert.Equal(4000, SDPPacket.Parse(ok.Body).FindULawAudioPort());

            // The BYE uses the To header of the client's 200, which carries the client's tag, so
            // it names the dialog the client created.
            peer.Write($"BYE sip:app@127.0.0.1 SIP/2.0\r\n{Dialog.Replace("<sip:app@127.0.0.1>", Peer.Header(ok.Headers, "To"))}CSeq: 2 BYE\r\nContent-Length: 0\r\n\r\n");
            Assert.StartsWith("SIP/2.0 200 ", peer.Read().Start);
            Assert.True(SpinWait.SpinUntil(() => endReason == SIPEvents.EndReason.Normal, 5000));
        }

        [Fact]
        public void IncomingInviteCancelledElsewhereIsTerminated()
        {
            using var peer = new Peer();
            using var client = Register(peer);
            SIPEvents.EndReason? endReason = null;
            client.OnEnd += (ended, status, reason) => endReason = reason;
            Ring(peer, client);

            // The CANCEL uses the INVITE's CSeq number 1, and its Reason, cause 200 "Call
            // completed elsewhere", must end the call with CallCompletedElsewhere.
            peer.Write($"CANCEL sip:app@127.0.0.1 SIP/2.0\r\n{Dialog}CSeq: 1 CANCEL\r\nReason: SIP;cause=200;text=\"Call completed elsewhere\"\r\nContent-Length: 0\r\n\r\n");
            // The client first answers the CANCEL itself, then ends the INVITE with a 487.
            Assert.Equal("1 CANCEL", Peer.Header(peer.Read().Headers, "CSeq"));
            var terminated = peer.Read();
            Assert.StartsWith("SIP/2.0 487 ", terminated.Start);
            Assert.Equal("1 INVITE", Peer.Header(terminated.Headers, "CSeq"));
            Assert.True(SpinWait.SpinUntil(() => endReason == SIPEvents.EndReason.CallCompletedElsewhere, 5000));
        }

        [Fact]
        public void OutgoingInviteIsAcknowledgedAndHungUpWithBye()
        {
            using var peer = new Peer();
            using var client = Register(peer);
            SDPPacket answer = null;
            client.OnAccept += (accepted, sdp) => answer = sdp;

            var call = client.Invite("door", SDPPacket.Parse(SdpAndH264Tests.Offer));
            var invite = peer.Read();
            Assert.Equal("INVITE sip:door@127.0.0.1 SIP/2.0", invite.Start);
            peer.Reply(invite, "200 OK", "Contact: <sip:door@127.0.0.1:5060;transport=tcp>\r\nContent-Type: application/sdp\r\n", SdpAndH264Tests.Offer);

            var ack = peer.Read();
            Assert.Equal("ACK sip:door@127.0.0.1 SIP/2.0", ack.Start);
            // The ACK keeps the INVITE's sequence number and changes only the method, so "1
            // INVITE" becomes "1 ACK".
            Assert.Equal(Peer.Header(invite.Headers, "CSeq").Replace("INVITE", "ACK"), Peer.Header(ack.Headers, "CSeq"));
            Assert.True(SpinWait.SpinUntil(() => answer != null, 5000));
            // The answer is the peer's own Offer, whose video port for payload 99 this test
            // expects to be 5550.
            Assert.Equal(5550, answer.FindVideoPort(99));

            call.EndCall();
            var bye = peer.Read();
            Assert.Equal("BYE sip:door@127.0.0.1 SIP/2.0", bye.Start);
            // The BYE must address the dialog by the tag the peer gave in its 200.
            Assert.EndsWith(";tag=p1", Peer.Header(bye.Headers, "To"));
        }
    }
}
