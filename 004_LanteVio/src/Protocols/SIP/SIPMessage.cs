/*
 * Holds one SIP message as a start line, named header properties and a body, and converts it to
 * and from text. The static constructor scans every property tagged with SIPFieldAttribute into a
 * map keyed by lower-case header name. ParseHeader uses that map to fill headers from "Name:
 * value" lines and records the order they arrived in. ToString walks the same map and order to
 * write them back. ReadNext (from a stream) and FromData (from bytes) both parse the header and
 * then attach the body sized by Content-Length. SIPSender builds responses and REGISTER requests
 * and hands them to a send delegate, and SIPAttributeList reads and writes ";"-separated
 * parameters.
 */
using LanteVio.Protocols.SDP;
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;

namespace LanteVio.Protocols.SIP
{
    public class SIPMessage
    {
        /// <summary>
        /// Unknown and Response are aliases of Invalid and share its value, so a response and an
        /// unlisted method both compare equal to Invalid.
        /// </summary>
        public enum SIPCommand
        {
            Invalid,
            Invite,
            Ack,
            Bye,
            Cancel,
            Options,
            Message,
            Subscribe,
            Notify,
            Info,
            Register,
            Prack,
            Unknown = Invalid,
            Response = Invalid
        }

        /// <summary>
        /// Reads the request URI from the start line. It returns null for a response line beginning
        /// with "SIP", or when the line has fewer than three space-separated parts. For "INVITE
        /// sip:100 SIP/2.0" it returns "sip:100".
        /// </summary>
        public string Uri
        {
            get
            {
                if (CommandRaw.StartsWith("SIP", StringComparison.Ordinal))
                {
                    return null;
                }
                string[] parts = CommandRaw.Split(' ');
                return parts.Length <= 2 ? null : parts[1];
            }
        }

        /// <summary>
        /// Returns Invalid for an unlisted method name. Split never returns an empty array, so
        /// the length check never fires.
        /// </summary>
        public SIPCommand Command
        {
            get
            {
                if (CommandRaw.StartsWith("SIP", StringComparison.Ordinal))
                {
                    return SIPCommand.Invalid;
                }
                string[] parts = CommandRaw.Split(' ');
                if (parts.Length == 0)
                {
                    return SIPCommand.Invalid;
                }
                try
                {
                    // ParseSIPCommand throws for any unlisted method name, and the catch turns
                    // that into Invalid.
                    return ParseSIPCommand(parts[0]);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return SIPCommand.Invalid;
                }
            }
        }

        /// <summary>
        /// Inverse of ParseSIPCommand. Invalid and its aliases have no text and throw.
        /// </summary>
        public static string SIPCommandToString(SIPCommand command)
        {
            switch (command)
            {
                case SIPCommand.Invite: return "INVITE";
                case SIPCommand.Ack: return "ACK";
                case SIPCommand.Bye: return "BYE";
                case SIPCommand.Cancel: return "CANCEL";
                case SIPCommand.Options: return "OPTIONS";
                case SIPCommand.Message: return "MESSAGE";
                case SIPCommand.Subscribe: return "SUBSCRIBE";
                case SIPCommand.Notify: return "NOTIFY";
                case SIPCommand.Info: return "INFO";
                case SIPCommand.Register: return "REGISTER";
                case SIPCommand.Prack: return "PRACK";
                default: throw new ArgumentOutOfRangeException(nameof(command), command, string.Format("unknown command: {0}", command));
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "invite" throws like any other unknown name.
        /// </summary>
        public static SIPCommand ParseSIPCommand(string command)
        {
            switch (command)
            {
                case "INVITE": return SIPCommand.Invite;
                case "ACK": return SIPCommand.Ack;
                case "BYE": return SIPCommand.Bye;
                case "CANCEL": return SIPCommand.Cancel;
                case "OPTIONS": return SIPCommand.Options;
                case "MESSAGE": return SIPCommand.Message;
                case "SUBSCRIBE": return SIPCommand.Subscribe;
                case "NOTIFY": return SIPCommand.Notify;
                case "INFO": return SIPCommand.Info;
                case "REGISTER": return SIPCommand.Register;
                case "PRACK": return SIPCommand.Prack;
                default: throw new ArgumentOutOfRangeException(nameof(command), command, "unknown command: " + command);
            }
        }

        public SIPStatus Status
        {
            // Only a response line starting with "SIP" carries a status. "SIP/2.0 180 Ringing"
            // splits into "SIP/2.0", "180", "Ringing" and yields 180, while a non-numeric second
            // part gives Invalid.
            get
            {
                if (!CommandRaw.StartsWith("SIP", StringComparison.Ordinal))
                {
                    return SIPStatus.Invalid;
                }
                string[] parts = CommandRaw.Split(' ');
                if (parts.Length < 2 || !int.TryParse(parts[1], out var status))
                {
                    return SIPStatus.Invalid;
                }
                return (SIPStatus)status;
            }
            set
            {
                // Rewrites the whole start line, for example 200 gives "SIP/2.0 200 OK".
                // SIPStatusToString throws for an unlisted status before CommandRaw is changed.
                CommandRaw = string.Format("SIP/2.0 {0} {1}", (int)value, SIPStatusToString(value));
            }
        }

        public SIPEvents.EndReason GetEndReason()
        {
            // Only a Reason header beginning exactly with "SIP;cause=200;" maps to
            // CallCompletedElsewhere; anything else, including no Reason header, gives Unknwon.
            return Reason != null && Reason.StartsWith("SIP;cause=200;", StringComparison.Ordinal)
                ? SIPEvents.EndReason.CallCompletedElsewhere
                : SIPEvents.EndReason.Unknwon;
        }

        /// <summary>
        /// The start line: a request line, a status line, or null before one is set.
        /// </summary>
        public string CommandRaw { get; set; }

        [SIPField("Max-Forwards")]
        public string MaxForwards { get; set; }

        // decoded from "Via:"
        // The Via header field indicates the transport used for the
        // transaction and identifies the location where the response is to
        // be sent. A Via header field value is added only after the
        // transport that will be used to reach the next hop has been
        // selected (which may involve the usage of the procedures in[4]).
        //
        // When the UAC creates a request, it MUST insert a Via into that
        // request.The protocol name and protocol version in the header
        // field MUST be SIP and 2.0, respectively.The Via header field
        // value MUST contain a branch parameter.This parameter is used to
        // identify the transaction created by that request.This parameter
        // is used by both the client and the server.
        //
        [SIPField("Via")]
        public List<string> Via { get; set; } = new List<string>();

        [SIPField("From")]
        public string From { get; set; }

        [SIPField("To")]
        public string To { get; set; }

        [SIPField("Call-ID")]
        public string CallID { get; set; }

        [SIPField("Event")]
        public string Event { get; set; }

        [SIPField("Allow-Events")]
        public string AllowEvents { get; set; }

        [SIPField("CSeq")]
        public string CSeq { get; set; }

        [SIPField("User-Agent")]
        public string UserAgent { get; set; }

        [SIPField("Route")]
        public List<string> Route { get; set; } = new List<string>();

        [SIPField("Record-Route")]
        public List<string> RecordRoute { get; set; } = new List<string>();

        [SIPField("RSeq")]
        public string RSeq { get; set; }

        [SIPField("Server")]
        public string Server { get; set; }

        [SIPField("Contact")]
        public string Contact { get; set; }

        [SIPField("Expires")]
        public string Expires { get; set; }

        [SIPField("Allow")]
        public string Allow { get; set; }

        [SIPField("Accept")]
        public string Accept { get; set; }

        [SIPField("Supported")]
        public string Supported { get; set; }

        [SIPField("Content")]
        public string Content { get; set; }

        [SIPField("Date")]
        public string Date { get; set; }

        [SIPField("Require")]
        public string Require { get; set; }

        [SIPField("Session-Expires")]
        public string SessionExpires { get; set; }

        [SIPField("Min-SE")]
        public string MinSE { get; set; }

        [SIPField("Content-Type")]
        public string ContentType { get; set; }

        [SIPField("WWW-Authenticate")]
        public string WWWAuthenticateRaw { get; set; }

        [SIPField("Authorization")]
        public string AuthorizationRaw { get; set; }

        [SIPField("Retry-After")]
        public string RetryAfter { get; set; }

        [SIPField("Subject")]
        public string Subject { get; set; }

        [SIPField("Accept-Encoding")]
        public string AcceptEncoding { get; set; }

        [SIPField("X-Asterisk-HangupCauseCode")]
        public string AsteriskHangupCauseCode { get; set; }

        [SIPField("X-Asterisk-HangupCause")]
        public string AsteriskHangupCause { get; set; }

        [SIPField("Reason")]
        public string Reason { get; set; }

        [SIPField("Accept-Language")]
        public string AcceptLanguage { get; set; }

        [SIPField("Content-Length")]
        public string ContentLengthRaw { get; set; }

        /// <summary>
        /// Parses the sequence number from CSeq. "1 INVITE" gives 1, while a missing CSeq, a value
        /// without a space such as "1", or a non-numeric first part gives -1.
        /// </summary>
        public int CSeqID
        {
            get
            {
                if (string.IsNullOrEmpty(CSeq))
                {
                    return -1;
                }
                string[] parts = CSeq.Split(' ');
                if (parts.Length < 2 || !int.TryParse(parts[0], out var id))
                {
                    return -1;
                }
                return id;
            }
        }

        public string Body { get; set; }

        /// <summary>
        /// True only while no start line has been set.
        /// </summary>
        public bool IsContinuation
        {
            get { return (CommandRaw == null); }
        }

        /// <summary>
        /// Parses WWWAuthenticateRaw anew on every read, so changes to a returned object are not
        /// stored until it is assigned back.
        /// </summary>
        public SIPAuthenticate WWWAuthenticate
        {
            get
            {
                if (string.IsNullOrEmpty(WWWAuthenticateRaw))
                {
                    return null;
                }
                return SIPAuthenticate.Parse(WWWAuthenticateRaw);
            }
            // Assigning null removes the header, because a null string property is not written by
            // ToString.
            set
            {
                WWWAuthenticateRaw = value == null ? null : value.ToString();
            }
        }

        public SIPAuthenticate Authorization
        {
            get
            {
                if (string.IsNullOrEmpty(AuthorizationRaw))
                {
                    return null;
                }
                return SIPAuthenticate.Parse(AuthorizationRaw);
            }
            set
            {
                AuthorizationRaw = value == null ? null : value.ToString();
            }
        }

        public int ContentLength
        {
            // An absent header counts as 0. A present but non-numeric value makes int.Parse throw.
            get
            {
                if (string.IsNullOrEmpty(ContentLengthRaw))
                {
                    return 0;
                }
                return int.Parse(ContentLengthRaw);
            }
            set
            {
                // The raw text is replaced only when the number differs, so a received "0005"
                // stays as written when 5 is set.
                if (string.IsNullOrEmpty(ContentLengthRaw) || ContentLength != value)
                {
                    ContentLengthRaw = value.ToString();
                }
            }
        }

        /// <summary>
        /// Default User-Agent value given to every message built through the public constructor.
        /// </summary>
        public const string StackUserAgent = "SAMPLE-VENDOR.example SIP-Stack";

        public const string ContentTypeSDP = "application/sdp";
        public const string ContentTypeText = "text/plain";
        public const string ContentTypeDTMF = "application/dtmf-relay";

        /// <summary>
        /// Line terminator used after the start line and each header, and twice in a row as the
        /// header/body separator.
        /// </summary>
        private static string NL = "\r\n";

        public SIPMessage()
        {
            // ParseHeader clears this again, so parsed messages keep only the User-Agent they
            // arrived with.
            UserAgent = StackUserAgent;
        }

        public void SetCommand(SIPCommand command, string uri)
        {
            // For Invite and "sip:100" the start line becomes "INVITE sip:100 SIP/2.0"; a command
            // without text throws from SIPCommandToString.
            CommandRaw = SIPCommandToString(command) + " " + uri + " SIP/2.0";
        }

        public void SetTextBody(string text)
        {
            ContentType = ContentTypeText;
            Body = text;
        }

        public void SetSDPBody(SDPPacket sdp)
        {
            ContentType = ContentTypeSDP;
            Body = sdp.ToString();
        }

        public void SetDTMFBody(char key)
        {
            ContentType = ContentTypeDTMF;
            // Key '5' gives the body "Signal=5" and "Duration=250", each ending in CRLF.
            Body = string.Format("Signal={0}\r\nDuration=250\r\n", key);
        }

        /// <summary>
        /// Binds one header property to its wire name. GetValue renders the property as header
        /// text, and SetValue stores a parsed value into it.
        /// </summary>
        private class PropertyAccess
        {
            public PropertyAccess(System.Reflection.PropertyInfo pi, string name)
            {
                Name = name;
                // A null property yields null, so the header is left out entirely. A string gives
                // one "Name: value" line, and a list gives one line per item, so an empty list
                // also writes nothing.
                GetValue = message =>
                    {
                        object value = pi.GetValue(message);
                        if (value == null)
                        {
                            return null;
                        }
                        if (pi.PropertyType == typeof(string))
                        {
                            return name + ": " + ((string)value) + NL;
                        }
                        if (pi.PropertyType == typeof(List<string>))
                        {
                            string lines = string.Empty;
                            foreach (string singleValue in (List<string>)value)
                            {
                                lines += name + ": " + singleValue + NL;
                            }
                            return lines;
                        }
                        return null;
                    };
                // List properties collect every occurrence of a repeated header, such as several
                // Via lines, while a string property keeps only the last value it was given.
                SetValue = (message, value) =>
                    {
                        if (pi.PropertyType == typeof(List<string>))
                        {
                            List<string> values = (List<string>)pi.GetValue(message);
                            if (values == null)
                            {
                                values = new List<string> { value };
                                pi.SetValue(message, values);
                                return;
                            }
                            values.Add(value);
                            return;
                        }
                        pi.SetValue(message, value);
                    };
            }

            public delegate string GetValueDelegate(SIPMessage message);
            public delegate void SetValueDelegate(SIPMessage message, string value);

            public GetValueDelegate GetValue { get; set; }
            public SetValueDelegate SetValue { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Lower-case names of the headers in the order ParseHeader read them. ToString writes
        /// these first.
        /// </summary>
        private List<string> _PropertyOrder = new List<string>();

        /// <summary>
        /// Returns null if the stream ends before the blank line that closes the header, even if
        /// some header lines were already read.
        /// </summary>
        public static SIPMessage ReadNext(StreamReader reader)
        {
            List<string> lines = new List<string>();
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    return null;
                }
                if (line == "")
                {
                    break;
                }
                lines.Add(line);
            }
            SIPMessage message = ParseHeader(lines);
            // The body is read as exactly this many characters. A Content-Length of 0 allocates an
            // empty buffer and skips the loop, giving an empty body.
            int contentLength = message.ContentLength;
            if (contentLength < 0)
            {
                throw new SIPMessageException();
            }
            StringBuilder body = new StringBuilder();
            // The buffer is capped at 4096, so a length of 10000 is read in blocks of 4096, 4096
            // and 1808.
            char[] bodychars = new char[Math.Min(contentLength, 4096)];
            int remaining = contentLength;
            while (remaining > 0)
            {
                int requested = Math.Min(remaining, bodychars.Length);
                int read = reader.ReadBlock(bodychars, 0, requested);
                // ReadBlock returns fewer characters only when the stream ends, so a short read
                // means a truncated body and throws.
                if (read != requested)
                {
                    throw new SIPMessageException();
                }
                body.Append(bodychars, 0, read);
                remaining -= read;
            }
            message.Body = body.ToString();
            return message;
        }

        /// <summary>
        /// Returns null when there is no blank line between header and body. A body whose UTF-8 byte
        /// count differs from Content-Length throws.
        /// </summary>
        public static SIPMessage FromData(byte[] data, int offset, int length)
        {
            string dataString = Encoding.UTF8.GetString(data, offset, length);
            string delimiter = NL + NL;
            // Only the first CRLFCRLF splits header from body; any later blank lines stay part of
            // the body.
            int offsetHeaderBody = dataString.IndexOf(delimiter, StringComparison.Ordinal);
            if (offsetHeaderBody != -1)
            {
                string header = dataString.Substring(0, offsetHeaderBody);
                string body = dataString.Substring(offsetHeaderBody + delimiter.Length);
                SIPMessage message = ParseHeader(header);
                // Content-Length is compared with the UTF-8 byte count, so a body "é" must be
                // declared as 2, not 1.
                if (message.ContentLength != Encoding.UTF8.GetByteCount(body))
                {
                    throw new ArgumentOutOfRangeException();
                }
                message.Body = body;
                return message;
            }
            return null;
        }

        public static SIPMessage FromData(byte[] data)
        {
            return FromData(data, 0, data.Length);
        }

        public static SIPMessage ParseHeader(string message)
        {
            // Splitting on CRLF alone means header lines ending in a bare LF are not separated.
            return ParseHeader(message.Split(new string[] { NL }, StringSplitOptions.None));
        }

        public static SIPMessage ParseHeader(IEnumerable<string> lines)
        {
            SIPMessage message = new SIPMessage();
            // Clears the constructor's default so the result only has headers that appear in the
            // input.
            message.UserAgent = null;
            foreach (string line in lines)
            {
                if (message.CommandRaw == null)
                {
                    // The first line, whatever it holds, becomes the start line; every later line
                    // is treated as a header.
                    message.CommandRaw = line;
                    continue;
                }
                // Splits at the first colon, so a line without any colon throws.
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    throw new SIPMessageException();
                }
                // Only the first colon separates name from value, so "Via: SIP/2.0/UDP host:5060"
                // keeps "SIP/2.0/UDP host:5060" as the value. Leading spaces are trimmed from the
                // value but trailing ones are kept.
                string[] parts = new string[] { line.Substring(0, colon).Trim(), line.Substring(colon + 1).TrimStart() };
                // Header names are matched case-insensitively through the lower-case key, so
                // "call-id" and "Call-ID" reach the same property.
                if (_PropertyAccess.TryGetValue(parts[0].ToLower(), out var pa))
                {
                    pa.SetValue.Invoke(message, parts[1]);
                    message._PropertyOrder.Add(parts[0].ToLower());
                    continue;
                }
                // Unrecognised headers are only printed and then dropped, so ToString does not
                // reproduce them.
                Console.WriteLine("unknown " + line);
            }
            return message;
        }

        /// <summary>
        /// Static field initialisers run before this body, so NL and _PropertyAccess already exist
        /// when FindProperties fills the map.
        /// </summary>
        static SIPMessage()
        {
            FindProperties();
        }

        /// <summary>
        /// Marks a property as a SIP header and gives its name as written on the wire.
        /// </summary>
        public class SIPFieldAttribute : Attribute
        {
            public SIPFieldAttribute(string name)
            {
                _Name = name;
            }

            private readonly string _Name;

            public string Name
            {
                get { return _Name; }
            }
        }

        /// <summary>
        /// Keyed by lower-case header name. Each entry keeps the attribute's original spelling,
        /// which ToString writes out.
        /// </summary>
        private static Dictionary<string, PropertyAccess> _PropertyAccess = new Dictionary<string, PropertyAccess>();

        private static void FindProperties()
        {
            // GetProperties returns public properties only, so a tagged non-public property is
            // never mapped.
            System.Reflection.PropertyInfo[] properties = typeof(SIPMessage).GetProperties();
            foreach (System.Reflection.PropertyInfo pi in properties)
            {
                SIPFieldAttribute attribute = pi.GetCustomAttribute<SIPFieldAttribute>();
                if (attribute == null)
                {
                    continue;
                }
                // Only readable and writable string or List<string> properties are accepted. Any
                // other tagged property throws here, inside the static constructor, so the type
                // cannot be initialised at all.
                if (!pi.CanRead || !pi.CanWrite ||
                    !((pi.PropertyType == typeof(string)) || (pi.PropertyType == typeof(List<string>))))
                {
                    throw new System.ApplicationException(string.Format("unsupported field {0} for property {1}", attribute.Name, pi.Name));
                }
                // Dictionary.Add throws when two properties carry names that differ only in case,
                // or the same name.
                _PropertyAccess.Add(attribute.Name.ToLower(), new PropertyAccess(pi, attribute.Name));
            }
        }

        /// <summary>
        /// Sets Content-Length as a side effect. It counts the UTF-8 bytes of the body.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(2048);
            if (string.IsNullOrEmpty(Body))
            {
                // Setting ContentLength here also makes an empty message carry "Content-Length:
                // 0", because the raw value is no longer empty.
                this.ContentLength = 0;
            }
            else
            {
                this.ContentLength = Encoding.UTF8.GetByteCount(Body);
            }
            sb.Append(CommandRaw + NL);
            // Headers that were read in come first, in their original order. The order list may
            // name a header more than once, so each name is written only at its first place.
            foreach (string name in this._PropertyOrder.Distinct())
            {
                if (!_PropertyAccess.TryGetValue(name, out var pa))
                {
                    continue;
                }
                string value = pa.GetValue.Invoke(this);
                if (value != null)
                {
                    sb.Append(value);
                }
            }
            // Headers that were never read in follow in the map's enumeration order; skipping
            // names already in _PropertyOrder keeps each header from being written twice.
            foreach (var kvPair in _PropertyAccess)
            {
                if (_PropertyOrder.Contains(kvPair.Key))
                {
                    continue;
                }
                string value = kvPair.Value.GetValue.Invoke(this);
                if (value != null)
                {
                    sb.Append(value);
                }
            }
            // The empty line ends the header section and is always written, even when there is no
            // body.
            sb.Append(NL);
            if (!string.IsNullOrEmpty(Body))
            {
                sb.Append(Body);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Goes through ToString, so it updates Content-Length the same way.
        /// </summary>
        public byte[] ToData()
        {
            return Encoding.UTF8.GetBytes(ToString());
        }

        public bool IsStatusInRange(int range)
        {
            // Range must be a multiple of 100. For example 200 accepts statuses 200 to 299, and
            // 180 throws.
            if ((range % 100) != 0) throw new ArgumentOutOfRangeException();
            return ((int)(Status) >= range) && ((int)(Status) <= range + 99);
        }

        /// <summary>
        /// Gives the reason phrase for the status line. Statuses without a phrase here throw, which
        /// also makes the Status setter reject them.
        /// </summary>
        public static string SIPStatusToString(SIPStatus status)
        {
            switch (status)
            {
                case SIPStatus.Trying:
                    return "Trying";
                case SIPStatus.DialogEstablishement:
                    return "Dialog Establishement";
                case SIPStatus.Ringing:
                    return "Ringing";
                case SIPStatus.SessionProgress:
                    return "Session Progress";
                case SIPStatus.Accepted:
                    return "Accepted";
                case SIPStatus.Ok:
                    return "OK";
                case SIPStatus.RequestTerminated:
                    return "Request Cancelled";
                case SIPStatus.Unauthorized:
                    return "Unauthorized";
                case SIPStatus.ProxyAuthenticationRequired:
                    return "Proxy Authentication Required";
                case SIPStatus.CallLegTransactionDoesNotExist:
                    return "Call Leg/Transaction Does Not Exist";
                case SIPStatus.Declined:
                    return "Declined";
                case SIPStatus.BusyHere:
                    return "Busy Here";
                case SIPStatus.ServiceUnavailable:
                    return "Service Unavailable";
                default:
                    throw new ArgumentOutOfRangeException(nameof(status));
            }
        }

        /// <summary>
        /// True when the CSeq text contains the method name, for example "2 INVITE" with Invite.
        /// </summary>
        public bool IsResponseTo(SIPCommand cmd)
        {
            return this.CSeq.Contains(SIPCommandToString(cmd));
        }
    }

    /// <summary>
    /// Turns received messages into responses and builds REGISTER requests. Every result goes out
    /// through the shared send delegate, and only the REGISTER variants pass a MessageContext.
    /// </summary>
    internal class SIPSender
    {
        private readonly SIPClient.SendMessageDelegate _SendMessage;
        private readonly SIPRequestBuilder _RequestBuilder;

        /// <summary>
        /// Creates a fresh Call-ID for each REGISTER request built below.
        /// </summary>
        private readonly SIPGenerator _Generator = new SIPGenerator();

        internal SIPSender(SIPClient.SendMessageDelegate sendMessage, SIPRequestBuilder requestBuilder)
        {
            _SendMessage = sendMessage;
            _RequestBuilder = requestBuilder;
        }

        private void Send(SIPMessage message, MessageContext context = null)
        {
            _SendMessage.Invoke(message, context);
        }

        public void SendTrying(SIPMessage message)
        {
            Send(_RequestBuilder.BuildResponseTo(message, SIPStatus.Trying));
        }

        public void SendDialogEstablishment(SIPMessage message)
        {
            Send(_RequestBuilder.BuildResponseTo(message, SIPStatus.DialogEstablishement));
        }

        public void SendProgress(SIPMessage message, SDPPacket sdp)
        {
            SIPMessage response = _RequestBuilder.BuildResponseTo(message, SIPStatus.SessionProgress);
            // A reliable provisional response reuses the request's CSeq number as RSeq and requires
            // 100rel.
            response.RSeq = response.CSeqID.ToString();
            response.Require = "100rel";
            if (sdp != null)
            {
                response.SetSDPBody(sdp);
            }
            Send(response);
        }

        public void SendRinging(SIPMessage message, SDPPacket sdp = null)
        {
            SIPMessage response = _RequestBuilder.BuildResponseTo(message, SIPStatus.Ringing);
            if (sdp != null)
            {
                response.SetSDPBody(sdp);
            }
            Send(response);
        }

        public void SendOk(SIPMessage message)
        {
            Send(_RequestBuilder.BuildResponseTo(message, SIPStatus.Ok));
        }

        public void SendAccepted(SIPMessage message)
        {
            Send(_RequestBuilder.BuildResponseTo(message, SIPStatus.Accepted));
        }

        public void SendCallLegTransactionDoesNotExist(SIPMessage message)
        {
            Send(_RequestBuilder.BuildResponseTo(message, SIPStatus.CallLegTransactionDoesNotExist));
        }

        public void SendRequestCancelled(SIPMessage message)
        {
            // Answers the cancelled INVITE, which has the CANCEL's CSeq number.
            SIPMessage response = _RequestBuilder.BuildResponseTo(message, SIPStatus.RequestTerminated);
            response.CSeq = message.CSeqID + " INVITE";
            Send(response);
        }

        public void SendServiceUnavailable(SIPMessage message)
        {
            Send(_RequestBuilder.BuildResponseTo(message, SIPStatus.ServiceUnavailable));
        }

        public void SendAck(SIPMessage message, SIPMessage request)
        {
            // The ACK starts as a response copy of message, then its start line is replaced with
            // an ACK to the original request's URI and its CSeq names ACK.
            SIPMessage response = _RequestBuilder.BuildResponseTo(message);
            response.SetCommand(SIPMessage.SIPCommand.Ack, request.Uri);
            response.CSeq = message.CSeqID + " ACK";
            Send(response);
        }

        public void SendRegister(int expire)
        {
            SIPMessage message = _RequestBuilder.BuildRequest(SIPMessage.SIPCommand.Register, _Generator.CreateCallID());
            message.Expires = expire.ToString();
            // An expiry of 0 is tagged GetRegisterState and any other value RegisterState, so the
            // handler of the reply can tell which request it answers.
            Send(message, new MessageContext { Type = expire == 0 ? MessageContext.Types.GetRegisterState : MessageContext.Types.RegisterState });
        }

        public void SendUnregister()
        {
            SIPMessage message = _RequestBuilder.BuildRequest(SIPMessage.SIPCommand.Register, _Generator.CreateCallID());
            message.Expires = "0";
            Send(message, new MessageContext { Type = MessageContext.Types.Unregister });
        }

        public void SendUnregisterOther(string contact)
        {
            SIPMessage message = _RequestBuilder.BuildRequest(SIPMessage.SIPCommand.Register, _Generator.CreateCallID());
            // Keeps the other contact's existing parameters and only sets or overwrites expires to
            // 0 before writing the address back.
            SIPAddress address = SIPAddress.ParseSingle(contact);
            SIPAttributeList attributes = SIPAttributeList.Parse(address.Appendix);
            attributes["expires"] = "0";
            address.Appendix = attributes.ToString();
            message.Contact = address.ToString();
            Send(message, new MessageContext { Type = MessageContext.Types.UnregisterOther });
        }

        public void SendFetchBindings(MessageContext.Callees callee)
        {
            SIPMessage message = _RequestBuilder.BuildRequest(SIPMessage.SIPCommand.Register, _Generator.CreateCallID());
            message.Expires = "0";
            // A null Contact is not written at all, so this REGISTER carries no binding of its
            // own.
            message.Contact = null;
            Send(message, new MessageContext { Type = MessageContext.Types.FetchBindings, Callee = callee });
        }

        public void SendOptions(SIPMessage message)
        {
            SIPMessage response = _RequestBuilder.BuildResponseTo(message, SIPStatus.Ok);
            // Answers OPTIONS with 200 OK and lists the methods and body type advertised to the
            // peer.
            response.Allow = "INVITE, ACK, CANCEL, OPTIONS, BYE, MESSAGE, INFO";
            response.Accept = "application/sdp";
            Send(response);
        }
    }

    /// <summary>
    /// Header parameters as name to value; a parameter without "=" is stored with a null value.
    /// </summary>
    public class SIPAttributeList : Dictionary<String, String>
    {
        public static SIPAttributeList Parse(string attributes)
        {
            SIPAttributeList result = new SIPAttributeList();
            foreach (var attr in attributes.Split(';'))
            {
                // "tag=abc;lr" yields tag mapped to "abc" and lr mapped to null. A part with more
                // than one "=" gives three or more pieces and is skipped.
                var splits = attr.Split('=');
                if (splits.Length == 1)
                {
                    // Add throws when a parameter name appears twice.
                    result.Add(splits[0], null);
                }
                if (splits.Length == 2)
                {
                    result.Add(splits[0], splits[1]);
                }
            }
            return result;
        }

        /// <summary>
        /// Joins entries with ";" and writes null values as a bare name, so the "tag=abc;lr"
        /// example is written back in the same form.
        /// </summary>
        public override string ToString()
        {
            string attributes = "";
            foreach (var pair in this)
            {
                if (!string.IsNullOrEmpty(attributes))
                {
                    attributes += ";";
                }
                if (pair.Value == null)
                {
                    attributes += pair.Key;
                }
                else
                {
                    attributes += pair.Key + "=" + pair.Value;
                }
            }
            return attributes;
        }
    }
}
