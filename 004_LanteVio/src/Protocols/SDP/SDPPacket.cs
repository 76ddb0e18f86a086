using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace LanteVio.Protocols.SDP
{
    /// <summary>
    /// A session description (RFC 4566) as carried in INVITE and 183/200 bodies: the session lines
    /// and one MediaAttribute per m= section. Parse reads v, o, s, c, t, a and m lines and skips
    /// other lines; ToString writes them back in that order with CR LF endings.
    /// </summary>
    public class SDPPacket
    {
        public string Version { get; set; }
        /// <summary>
        /// The whole o= value, e.g. "sip 1247 1247 IN IP4 10.0.0.2".
        /// </summary>
        public string SessionID { get; set; }
        public string SessionName { get; set; }
        /// <summary>
        /// The c= value, e.g. "IN IP4 10.0.0.2".
        /// </summary>
        public string ConnectionInfo { get; set; }
        public string Time { get; set; }
        public List<MediaAttribute> MediaAttributes { get; set; } = new List<MediaAttribute>();

        private readonly List<string> _SessionAttributes = new List<string>();

        private const string NL = "\r\n";

        /// <summary>
        /// One m= section with the a= lines that follow it.
        /// </summary>
        public class MediaAttribute
        {
            public enum Media
            {
                Audio,
                Video
            }

            public enum Transport
            {
                RTPAVP
            }

            public Media MediaType { get; set; }
            public int Port { get; set; }
            public Transport TransportType { get; set; }
            public List<int> CodecTypes { get; set; } = new List<int>();
            /// <summary>
            /// The a= values without "a=", e.g. "rtpmap:99 H264/90000" or "sendrecv".
            /// </summary>
            public List<string> Attributes { get; set; } = new List<string>();

            /// <summary>
            /// Each "ssrc:&lt;id&gt; &lt;attribute&gt;" line as id and attribute, in the order given.
            /// </summary>
            public IEnumerable<KeyValuePair<uint, string>> GetSyncSource()
            {
                foreach (var attribute in Attributes.Where(x => x.StartsWith("ssrc:", StringComparison.Ordinal)))
                {
                    var parts = attribute.Substring(5).Split(new[] { ' ' }, 2);
                    if (uint.TryParse(parts[0], out var ssrc))
                        yield return new KeyValuePair<uint, string>(ssrc, parts.Length > 1 ? parts[1] : "");
                }
            }

            /// <summary>
            /// Each "rtpmap:&lt;type&gt; &lt;encoding&gt;" line as payload type and encoding.
            /// </summary>
            internal IEnumerable<KeyValuePair<int, string>> GetRtpMaps()
            {
                foreach (var attribute in Attributes.Where(x => x.StartsWith("rtpmap:", StringComparison.Ordinal)))
                {
                    var parts = attribute.Substring(7).Split(new[] { ' ' }, 2);
                    if (parts.Length == 2 && int.TryParse(parts[0], out var payloadType))
                        yield return new KeyValuePair<int, string>(payloadType, parts[1]);
                }
            }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append("m=" + MediaType.ToString().ToLowerInvariant() + " " + Port + " " + TransportType.ToString().Insert(3, "/"));
                foreach (var codec in CodecTypes)
                    sb.Append(" " + codec);
                sb.Append(NL);
                foreach (var attribute in Attributes)
                    sb.Append("a=" + attribute + NL);
                return sb.ToString();
            }
        }

        /// <summary>
        /// A media section of another kind than audio or video, or with another transport than
        /// RTP/AVP, is skipped with its a= lines. A missing body gives an empty description.
        /// </summary>
        public static SDPPacket Parse(string text)
        {
            var sdp = new SDPPacket();
            MediaAttribute media = null;
            bool inMedia = false;
            foreach (var line in (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Length < 2 || line[1] != '=')
                    continue;
                string value = line.Substring(2);
                switch (line[0])
                {
                    case 'v': sdp.Version = value; break;
                    case 'o': sdp.SessionID = value; break;
                    case 's': sdp.SessionName = value; break;
                    case 'c': sdp.ConnectionInfo = sdp.ConnectionInfo ?? value; break;
                    case 't': sdp.Time = value; break;
                    case 'a':
                        if (!inMedia)
                            sdp._SessionAttributes.Add(value);
                        else if (media != null)
                            media.Attributes.Add(value);
                        break;
                    case 'm':
                        inMedia = true;
                        media = ParseMedia(value.Split(' '));
                        if (media != null)
                            sdp.MediaAttributes.Add(media);
                        break;
                }
            }
            return sdp;
        }

        private static MediaAttribute ParseMedia(string[] parts)
        {
            if (parts.Length < 3
                || !Enum.TryParse(parts[0], true, out MediaAttribute.Media mediaType)
                || !Enum.TryParse(parts[2].Replace("/", ""), true, out MediaAttribute.Transport transport)
                || !int.TryParse(parts[1], out var port))
                return null;
            var media = new MediaAttribute { MediaType = mediaType, Port = port, TransportType = transport };
            foreach (var codec in parts.Skip(3))
                if (int.TryParse(codec, out var codecType))
                    media.CodecTypes.Add(codecType);
            return media;
        }

        /// <summary>
        /// The address of the c= line, or null when there is none.
        /// </summary>
        public IPAddress FindIPAddress()
        {
            if (string.IsNullOrEmpty(ConnectionInfo))
                return null;
            return IPAddress.Parse(ConnectionInfo.Split(' ').Last());
        }

        /// <summary>
        /// The port of the first audio section offering PCMU (payload type 0), or -1.
        /// </summary>
        public int FindULawAudioPort()
        {
            var audio = MediaAttributes.FirstOrDefault(x => x.MediaType == MediaAttribute.Media.Audio && x.CodecTypes.Contains(0));
            return audio == null ? -1 : audio.Port;
        }

        /// <summary>
        /// The port of the first video section offering the payload type, or -1.
        /// </summary>
        public int FindVideoPort(int payloadType)
        {
            var video = MediaAttributes.FirstOrDefault(x => x.MediaType == MediaAttribute.Media.Video && x.CodecTypes.Contains(payloadType));
            return video == null ? -1 : video.Port;
        }

        /// <summary>
        /// Payload type and encoding ("H264/90000") of every H.264 rtpmap in the video sections.
        /// </summary>
        public IEnumerable<KeyValuePair<int, string>> FindH264PayloadType()
        {
            return MediaAttributes.Where(x => x.MediaType == MediaAttribute.Media.Video)
                .SelectMany(x => x.GetRtpMaps())
                .Where(x => x.Value.StartsWith("H264/", StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            AppendLine(sb, 'v', Version);
            AppendLine(sb, 'o', SessionID);
            AppendLine(sb, 's', SessionName);
            AppendLine(sb, 'c', ConnectionInfo);
            AppendLine(sb, 't', Time);
            foreach (var attribute in _SessionAttributes)
                AppendLine(sb, 'a', attribute);
            foreach (var media in MediaAttributes)
                sb.Append(media);
            return sb.ToString();
        }

        private static void AppendLine(StringBuilder sb, char type, string value)
        {
            if (value != null)
                sb.Append(type + "=" + value + NL);
        }
    }
}
