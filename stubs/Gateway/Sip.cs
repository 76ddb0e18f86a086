// Stand-in for the gateway device's SIP side: a registrar with digest authentication for the
// configured users, and the door station. `ring` sends an INVITE (PCMU audio, H.264 video) over the
// TCP connection each app registered on; the app answering gets the door's media, its own audio is
// written to a WAV, and the call ends on BYE or `hangup`. An unanswered call leaves a mailbox
// message. The app's own INVITE to a camera id (live view) is answered with the camera's media.
// TCP on 127.0.0.1 only: plain on SipPort, TLS with the gateway's certificate on SipTlsPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IPClient.Model;

namespace Gateway
{
    /// <summary>A SIP request or response as text: start line, headers in order, body.</summary>
    public class SipMessage
    {
        public string StartLine;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public string Body = string.Empty;

        public bool IsRequest => !StartLine.StartsWith("SIP/", StringComparison.Ordinal);
        public string Method => IsRequest ? StartLine.Split(' ')[0] : (this["CSeq"] ?? "").Split(' ').Last();
        public string Uri => StartLine.Split(' ')[1];
        public int Status => IsRequest ? 0 : int.Parse(StartLine.Split(' ')[1]);

        private static readonly Dictionary<string, string> Compact = new Dictionary<string, string>
        {
            ["v"] = "Via", ["f"] = "From", ["t"] = "To", ["i"] = "Call-ID", ["m"] = "Contact", ["l"] = "Content-Length", ["c"] = "Content-Type"
        };

        public string this[string name]
        {
            get => Headers.FirstOrDefault(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
            set
            {
                Headers.RemoveAll(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (value != null) Headers.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        public IEnumerable<string> All(string name) =>
            Headers.Where(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value);

        public override string ToString()
        {
            var text = new StringBuilder(StartLine).Append("\r\n");
            foreach (var header in Headers.Where(h => !h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)))
                text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            text.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(Body)).Append("\r\n\r\n").Append(Body);
            return text.ToString();
        }

        /// <summary>Reads one message; null when the connection closed. Blank keep-alive lines are skipped.</summary>
        public static SipMessage Read(Stream stream)
        {
            string line;
            do
            {
                line = ReadLine(stream);
                if (line == null) return null;
            } while (line.Length == 0);

            var message = new SipMessage { StartLine = line };
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                var colon = line.IndexOf(':');
                if (colon <= 0) continue;
                var name = line.Substring(0, colon).Trim();
                message.Headers.Add(new KeyValuePair<string, string>(Compact.TryGetValue(name, out var full) ? full : name, line.Substring(colon + 1).Trim()));
            }
            if (line == null) return null;

            var length = int.TryParse(message["Content-Length"], out var l) ? l : 0;
            var body = new byte[length];
            for (var read = 0; read < length;)
            {
                var n = stream.Read(body, read, length - read);
                if (n == 0) return null;
                read += n;
            }
            message.Body = Encoding.UTF8.GetString(body);
            return message;
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') bytes.Add((byte)b);
            return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }
    }

    public class Sip
    {
        private const string Realm = "quadara-gateway";
        private static readonly TimeSpan RingTimeout = TimeSpan.FromSeconds(30);

        private readonly Settings _settings;
        private readonly State _state;
        private readonly Push _push;
        private readonly object _lock = new object();
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly HashSet<string> _nonces = new HashSet<string>();
        private readonly Dictionary<string, CameraCall> _cameraCalls = new Dictionary<string, CameraCall>();
        private DoorCall _call;
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<Connection> _connections = new List<Connection>();

        private class Connection
        {
            public TcpClient Client;
            public Stream Stream;
            public string User;

            public void Send(SipMessage message)
            {
                var data = Encoding.UTF8.GetBytes(message.ToString());
                try
                {
                    lock (this) Stream.Write(data, 0, data.Length);
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException)
                {
                    Program.Log($"SIP: {message.StartLine} not sent, the connection is gone");
                }
            }
        }

        private class Binding
        {
            public Connection Connection;
            public string User, ContactUri;
            public DateTime Expires;
        }

        /// <summary>One INVITE of a door call to one registered app.</summary>
        private class Leg
        {
            public Binding Binding;
            public string CallId, Branch, FromHeader, ToHeader;
            public SipMessage Invite;
            public bool Failed;
        }

        private class DoorCall
        {
            public CallLogResponseInner Entry;
            public string Guid;
            public readonly List<Leg> Legs = new List<Leg>();
            public Leg Accepted;
            public MediaSession Media;
            public Timer Timeout;
        }

        private class CameraCall
        {
            public Connection Connection;
            public MediaSession Media;
        }

        public Sip(Settings settings, State state, Push push)
        {
            _settings = settings;
            _state = state;
            _push = push;
        }

        /// <summary>Listens on SipPort, and with TLS on SipTlsPort (unless 0).</summary>
        public void Start()
        {
            Listen(_settings.SipPort, false);
            if (_settings.SipTlsPort > 0)
                Listen(_settings.SipTlsPort, true);
        }

        private void Listen(int port, bool tls)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _listeners.Add(listener);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException)
                    {
                        return; // stopped
                    }
                    new Thread(() => Serve(client, tls)) { IsBackground = true, Name = "SIP connection" }.Start();
                }
            }) { IsBackground = true, Name = "SIP accept" }.Start();
        }

        /// <summary>Ends a door call, stops listening and closes every connection.</summary>
        public void Stop()
        {
            _listeners.ForEach(l => l.Stop());
            lock (_lock)
            {
                if (_call != null)
                    End(_call, "the gateway stopped");
                foreach (var id in _cameraCalls.Keys.ToList())
                    OnBye(id);
                foreach (var connection in _connections)
                    connection.Client.Close();
            }
        }

        public string Registrations()
        {
            lock (_lock)
                return _bindings.Count == 0
                    ? "no SIP registrations"
                    : string.Join("\n", _bindings.Select(b => $"{b.User} at {b.ContactUri} until {b.Expires:HH:mm:ss}"));
        }

        private void Serve(TcpClient client, bool tls)
        {
            var connection = new Connection { Client = client, Stream = client.GetStream() };
            lock (_lock) _connections.Add(connection);
            Program.Log($"SIP: connection from {client.Client.RemoteEndPoint}{(tls ? " (TLS)" : "")}");
            try
            {
                if (tls)
                {
                    var ssl = new SslStream(connection.Stream);
                    ssl.AuthenticateAsServer(Rest.Certificate());
                    connection.Stream = ssl;
                }
                SipMessage message;
                while ((message = SipMessage.Read(connection.Stream)) != null)
                {
                    try
                    {
                        Handle(connection, message);
                    }
                    catch (Exception e)
                    {
                        Program.Log($"SIP: error handling {message.StartLine}: {e.Message}");
                    }
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or System.Security.Authentication.AuthenticationException)
            {
                // the app closed the connection (or refused the certificate), or the gateway stopped
            }
            finally
            {
                lock (_lock)
                {
                    _connections.Remove(connection);
                    _bindings.RemoveAll(b => b.Connection == connection);
                    foreach (var id in _cameraCalls.Where(c => c.Value.Connection == connection).Select(c => c.Key).ToList())
                        OnBye(id);
                    if (_call?.Accepted?.Binding.Connection == connection)
                        End(_call, "the app's connection closed");
                }
                client.Close();
                Program.Log("SIP: connection closed" + (connection.User != null ? $" ({connection.User})" : ""));
            }
        }

        private void Handle(Connection connection, SipMessage message)
        {
            if (!message.IsRequest)
            {
                OnResponse(message);
                return;
            }

            switch (message.Method)
            {
                case "REGISTER":
                    Register(connection, message);
                    break;
                case "INVITE":
                    if (Authenticate(connection, message) != null)
                        AnswerCameraCall(connection, message);
                    break;
                case "ACK":
                    break;
                case "BYE":
                    connection.Send(Response(message, 200, "OK"));
                    OnBye(message["Call-ID"]);
                    break;
                case "CANCEL":
                    connection.Send(Response(message, 200, "OK"));
                    OnBye(message["Call-ID"]);
                    break;
                case "MESSAGE":
                case "INFO":
                    Program.Log($"SIP {message.Method} from the app: {message.Body.Trim()}");
                    connection.Send(Response(message, 200, "OK"));
                    break;
                default:
                    connection.Send(Response(message, 200, "OK"));
                    break;
            }
        }

        // ---- registrar ----

        /// <summary>Checks the digest in Authorization; without one, or with a wrong one, sends 401 and returns null.</summary>
        private string Authenticate(Connection connection, SipMessage request)
        {
            if (connection.User != null && request.Method != "REGISTER")
                return connection.User;

            var authorization = request["Authorization"];
            if (authorization != null)
            {
                var fields = Regex.Matches(authorization, "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]+))")
                    .ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
                fields.TryGetValue("username", out var user);
                fields.TryGetValue("nonce", out var nonce);
                fields.TryGetValue("uri", out var uri);
                fields.TryGetValue("response", out var response);
                bool knownNonce;
                lock (_lock) knownNonce = nonce != null && _nonces.Remove(nonce);
                if (knownNonce && user != null && _settings.UserPasswords.TryGetValue(user, out var password))
                {
                    var ha1 = Md5($"{user}:{Realm}:{password}");
                    var ha2 = Md5($"{request.Method}:{uri}");
                    if (Md5($"{ha1}:{nonce}:{ha2}") == response)
                        return user;
                }
                Program.Log($"SIP: wrong credentials for '{user}' in {request.Method}");
            }

            var nonceValue = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (_lock) _nonces.Add(nonceValue);
            var challenge = Response(request, 401, "Unauthorized");
            challenge["WWW-Authenticate"] = $"Digest realm=\"{Realm}\", nonce=\"{nonceValue}\", algorithm=MD5";
            connection.Send(challenge);
            return null;
        }

        private void Register(Connection connection, SipMessage request)
        {
            var user = Authenticate(connection, request);
            if (user == null) return;
            connection.User = user;

            var contact = request["Contact"];
            var expires = int.TryParse(request["Expires"], out var e) ? e : 60;
            var contactUri = contact == null ? null : Regex.Match(contact, "<([^>]*)>").Groups[1].Value;
            Binding added = null;
            lock (_lock)
            {
                if (contact != null && expires > 0)
                {
                    _bindings.RemoveAll(b => b.Connection == connection || b.ContactUri == contactUri);
                    added = new Binding { Connection = connection, User = user, ContactUri = contactUri, Expires = DateTime.Now.AddSeconds(expires) };
                    _bindings.Add(added);
                }
                else if (contact != null)
                    _bindings.RemoveAll(b => b.ContactUri == contactUri || b.Connection == connection);
            }

            var ok = Response(request, 200, "OK");
            List<Binding> current;
            lock (_lock) current = _bindings.Where(b => b.User == user).ToList();
            foreach (var binding in current)
                ok.Headers.Add(new KeyValuePair<string, string>("Contact", $"<{binding.ContactUri}>;expires={(int)Math.Max(0, (binding.Expires - DateTime.Now).TotalSeconds)}"));
            ok["Expires"] = expires.ToString();
            connection.Send(ok);
            Program.Log(added != null ? $"SIP: {user} registered at {contactUri} for {expires} s" : $"SIP: {user} unregistered or asked for its bindings");

            if (added != null)
                lock (_lock)
                    if (_call != null && _call.Accepted == null && _call.Legs.All(l => l.Binding.ContactUri != contactUri))
                        AddLeg(_call, added);
        }

        // ---- door station: calls to the app ----

        /// <summary>Rings every registered app (or only the given user's): INVITE, push, and a call log entry.</summary>
        public void Ring(string cameraId = null, string user = null)
        {
            lock (_lock)
            {
                if (_call != null)
                {
                    Program.Log("a door call is already going on; `hangup` first");
                    return;
                }

                var entry = _state.AddCall(cameraId ?? _state.Cameras[0].Id);
                var call = new DoorCall { Entry = entry, Guid = Guid.NewGuid().ToString(), Media = new MediaSession { Camera = CameraIndex(entry.Address) } };
                _call = call;
                var targets = _bindings.Where(b => (user == null || b.User == user) && b.Expires > DateTime.Now).ToList();
                Program.Log($"door call {entry.Id} from {entry.Name}: ringing {targets.Count} registered app(s)");
                foreach (var binding in targets)
                    AddLeg(call, binding);
                call.Timeout = new Timer(_ => Timeout(call), null, RingTimeout, System.Threading.Timeout.InfiniteTimeSpan);
                _push.Send("INCOMING_CALL", new Dictionary<string, string> { ["call-id"] = call.Guid, ["caller-name"] = entry.Name });
            }
        }

        private void AddLeg(DoorCall call, Binding binding)
        {
            var camera = call.Entry.Address;
            var leg = new Leg
            {
                Binding = binding,
                CallId = Guid.NewGuid().ToString("N") + "@127.0.0.1",
                Branch = "z9hG4bK" + Guid.NewGuid().ToString("N").Substring(0, 16),
                FromHeader = $"\"{call.Entry.Name}\" <sip:{camera}@127.0.0.1>;tag={Guid.NewGuid().ToString("N").Substring(0, 8)}",
                ToHeader = $"<sip:{binding.User}@127.0.0.1>"
            };
            var invite = new SipMessage { StartLine = $"INVITE {binding.ContactUri} SIP/2.0" };
            invite["Via"] = $"SIP/2.0/TCP 127.0.0.1:{_settings.SipPort};branch={leg.Branch}";
            invite["Max-Forwards"] = "70";
            invite["From"] = leg.FromHeader;
            invite["To"] = leg.ToHeader;
            invite["Call-ID"] = leg.CallId;
            invite["CSeq"] = "1 INVITE";
            invite["Contact"] = $"<sip:{camera}@127.0.0.1:{_settings.SipPort};transport=tcp>";
            invite["Allow"] = "INVITE, ACK, CANCEL, OPTIONS, BYE, MESSAGE, INFO";
            invite["Subject"] = "door call";
            invite["Content-Type"] = "application/sdp";
            invite.Body = call.Media.Sdp("Door call");
            leg.Invite = invite;
            call.Legs.Add(leg);
            binding.Connection.Send(invite);
        }

        private void OnResponse(SipMessage response)
        {
            lock (_lock)
            {
                var call = _call;
                var leg = call?.Legs.FirstOrDefault(l => l.CallId == response["Call-ID"]);
                if (leg == null || response.Method != "INVITE")
                    return;

                if (response.Status < 200)
                {
                    Program.Log($"door call {call.Entry.Id}: {response.StartLine.Substring(8)} from {leg.Binding.User}");
                    return;
                }

                leg.ToHeader = response["To"];
                if (response.Status >= 300)
                {
                    leg.Binding.Connection.Send(Request("ACK", leg, 1, leg.Branch));
                    leg.Failed = true;
                    Program.Log($"door call {call.Entry.Id}: {leg.Binding.User} answered {response.Status}");
                    if (call.Accepted == null && call.Legs.All(l => l.Failed))
                        End(call, "not answered");
                    return;
                }

                leg.Binding.Connection.Send(Request("ACK", leg, 1));
                if (call.Accepted != null)
                {
                    leg.Binding.Connection.Send(Request("BYE", leg, 2));
                    return;
                }

                call.Accepted = leg;
                call.Timeout.Dispose();
                lock (_state.Lock)
                {
                    call.Entry.AcceptedBy = leg.Binding.User;
                    call.Entry.Status = CallLogResponseInner.StatusEnum.VIEWED;
                }
                Program.Log($"door call {call.Entry.Id}: accepted by {leg.Binding.User}");
                foreach (var other in call.Legs.Where(l => l != leg && !l.Failed))
                    other.Binding.Connection.Send(Request("CANCEL", other, 1, other.Branch));
                StartMedia(call.Media, response.Body, Path.Combine(_settings.DataDir, $"call-{call.Entry.Id}-app.wav"));
            }
        }

        private void StartMedia(MediaSession media, string sdp, string recording)
        {
            var (address, audioPort, videoPort, audioInactive) = ParseSdp(sdp);
            if (address == null || !IPAddress.IsLoopback(address))
            {
                Program.Log($"media: the SDP names {address}; only 127.0.0.1 is served, no media sent");
                return;
            }
            media.StopVideo();
            if (audioPort > 0 && !audioInactive)
            {
                media.SendAudio(new IPEndPoint(address, audioPort));
                if (recording != null) media.Record(recording);
            }
            if (videoPort > 0)
                media.SendVideo(new IPEndPoint(address, videoPort));
        }

        /// <summary>The early media of the ringing call: video to the given address, and the SDP describing it.</summary>
        public string EarlyMedia(string ip, int port)
        {
            lock (_lock)
            {
                if (_call == null || !IPAddress.TryParse(ip, out var address) || !IPAddress.IsLoopback(address = address.MapToIPv4()))
                    return null;
                _call.Media.SendVideo(new IPEndPoint(address, port));
                return _call.Media.Sdp("Early media", audio: false);
            }
        }

        /// <summary>The door call's video shows the activated camera from now on.</summary>
        public void ActivateCamera(string cameraId)
        {
            lock (_lock)
                if (_call != null)
                    _call.Media.Camera = CameraIndex(cameraId);
        }

        private int CameraIndex(string cameraId)
        {
            lock (_state.Lock)
                return Math.Max(0, _state.Cameras.FindIndex(c => c.Id == cameraId));
        }

        public void Hangup()
        {
            lock (_lock)
            {
                var call = _call;
                if (call == null)
                {
                    foreach (var id in _cameraCalls.Keys.ToList())
                        OnBye(id);
                    Program.Log("no door call to hang up");
                    return;
                }

                if (call.Accepted != null)
                    call.Accepted.Binding.Connection.Send(Request("BYE", call.Accepted, 2));
                else
                    foreach (var leg in call.Legs.Where(l => !l.Failed))
                        leg.Binding.Connection.Send(Request("CANCEL", leg, 1, leg.Branch));
                End(call, "hung up at the door");
            }
        }

        private void Timeout(DoorCall call)
        {
            lock (_lock)
            {
                if (_call != call || call.Accepted != null) return;
                foreach (var leg in call.Legs.Where(l => !l.Failed))
                    leg.Binding.Connection.Send(Request("CANCEL", leg, 1, leg.Branch));
                End(call, "nobody answered");
            }
        }

        private void OnBye(string callId)
        {
            lock (_lock)
            {
                if (_cameraCalls.Remove(callId, out var cameraCall))
                {
                    cameraCall.Media.Dispose();
                    Program.Log("live view ended");
                    return;
                }

                var call = _call;
                if (call?.Accepted != null && call.Accepted.CallId == callId)
                    End(call, "the app hung up");
            }
        }

        private void End(DoorCall call, string reason)
        {
            if (_call != call) return;
            _call = null;
            call.Timeout?.Dispose();
            call.Media.Dispose();
            if (call.Accepted == null)
                _state.AddMailbox(call.Entry);
            Program.Log($"door call {call.Entry.Id} ended: {reason}");
            _push.SendStatus();
        }

        // ---- live view: the app calls a camera ----

        private void AnswerCameraCall(Connection connection, SipMessage invite)
        {
            var cameraId = Regex.Match(invite.Uri, "sip:([^@;>]+)").Groups[1].Value;
            lock (_state.Lock)
                if (_state.Cameras.All(c => c.Id != cameraId))
                {
                    connection.Send(Response(invite, 404, "Not Found"));
                    return;
                }

            connection.Send(Response(invite, 100, "Trying"));
            var media = new MediaSession { Camera = CameraIndex(cameraId) };
            var (_, audioPort, _, audioInactive) = ParseSdp(invite.Body);
            var ok = Response(invite, 200, "OK");
            ok["To"] = invite["To"] + ";tag=" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ok["Contact"] = $"<sip:{cameraId}@127.0.0.1:{_settings.SipPort};transport=tcp>";
            ok["Content-Type"] = "application/sdp";
            ok.Body = media.Sdp("Live view", audio: audioPort > 0);
            lock (_lock) _cameraCalls[invite["Call-ID"]] = new CameraCall { Connection = connection, Media = media };
            connection.Send(ok);
            Program.Log($"live view of {cameraId} for {connection.User}");
            StartMedia(media, invite.Body, null);
        }

        // ---- messages ----

        private static SipMessage Response(SipMessage request, int status, string reason)
        {
            var response = new SipMessage { StartLine = $"SIP/2.0 {status} {reason}" };
            foreach (var via in request.All("Via"))
                response.Headers.Add(new KeyValuePair<string, string>("Via", via));
            response["From"] = request["From"];
            response["To"] = request["To"];
            response["Call-ID"] = request["Call-ID"];
            response["CSeq"] = request["CSeq"];
            response["User-Agent"] = "quadaRa gateway stand-in";
            return response;
        }

        /// <summary>An in-dialog request of a leg; CANCEL and the ACK of a failure reuse the INVITE's branch.</summary>
        private SipMessage Request(string method, Leg leg, int sequence, string branch = null)
        {
            var request = new SipMessage { StartLine = $"{method} {leg.Binding.ContactUri} SIP/2.0" };
            request["Via"] = $"SIP/2.0/TCP 127.0.0.1:{_settings.SipPort};branch={branch ?? "z9hG4bK" + Guid.NewGuid().ToString("N").Substring(0, 16)}";
            request["Max-Forwards"] = "70";
            request["From"] = leg.FromHeader;
            request["To"] = method == "CANCEL" ? leg.Invite["To"] : leg.ToHeader;
            request["Call-ID"] = leg.CallId;
            request["CSeq"] = $"{sequence} {method}";
            return request;
        }

        private static (IPAddress address, int audioPort, int videoPort, bool audioInactive) ParseSdp(string sdp)
        {
            IPAddress address = null;
            int audio = 0, video = 0;
            var inactive = false;
            string media = null;
            foreach (var line in (sdp ?? "").Split('\n').Select(l => l.Trim()))
            {
                if (line.StartsWith("c=IN IP", StringComparison.Ordinal) && IPAddress.TryParse(line.Substring(9).Split('/')[0], out address))
                    address = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                else if (line.StartsWith("m=", StringComparison.Ordinal))
                {
                    var parts = line.Substring(2).Split(' ');
                    media = parts[0];
                    if (media == "audio") int.TryParse(parts[1], out audio);
                    if (media == "video") int.TryParse(parts[1], out video);
                }
                else if (line == "a=inactive" && media == "audio")
                    inactive = true;
            }
            return (address, audio, video, inactive);
        }

        private static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
