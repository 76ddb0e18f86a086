// Stand-in for the gateway device's configuration: ports, users, identity and data folder of the
// gateway stand-in. Every value has a default and can be set as a command-line option
// (--http-port 8080) or an environment variable (GATEWAY_HTTP_PORT=8080); the option wins.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gateway
{
    /// <summary>
    /// The settings of the stand-in. A property named HttpPort is set by --http-port or
    /// GATEWAY_HTTP_PORT.
    /// </summary>
    public class Settings
    {
        /// <summary>Port of the REST API (base paths /api/v1 and /v1), the files and description.xml.</summary>
        public int HttpPort { get; set; } = 8080;

        /// <summary>Port of the same API over HTTPS (the gateway's certificate, gateway.crt); 0 turns it off.</summary>
        public int HttpsPort { get; set; } = 8443;

        /// <summary>Port of the SIP registrar and door station (plain TCP).</summary>
        public int SipPort { get; set; } = 5060;

        /// <summary>Port of the same over TLS (the gateway's certificate), where the app talks TLS; 0 turns it off.</summary>
        public int SipTlsPort { get; set; } = 5061;

        public int MqttPort { get; set; } = 1883;

        /// <summary>UDP port the SSDP answers listen on.</summary>
        public int SsdpPort { get; set; } = 1900;

        /// <summary>Port of the phone's push receiver when the token does not name one.</summary>
        public int PushPort { get; set; } = 8091;

        /// <summary>Users as "name:password" pairs, separated by commas.</summary>
        public string Users { get; set; } = "user:secret";

        /// <summary>Folder for pictures, recordings and the log.</summary>
        public string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "quadara-gateway");

        public string DeviceId { get; set; } = "GW-0001";
        public string DeviceName { get; set; } = "Gateway";
        public string DeviceType { get; set; } = "gateway";
        public string SoftwareVersion { get; set; } = "1.10.0";

        /// <summary>The features /ipclient/feature reports: FeatureResponse property names, separated by commas.</summary>
        public string Features { get; set; } = "SipCalls,DoorSpy,DoorOpenerInDoorSpy,PacketBox";

        /// <summary>API paths whose service is down (answering 503), such as /postbox: separated by commas.</summary>
        public string Offline { get; set; } = "";

        /// <summary>The user name a demo account gets; its password is made anew per request.</summary>
        public string DemoUser { get; set; } = "demo";

        /// <summary>The users from Users, and the demo accounts made at run time.</summary>
        public ConcurrentDictionary<string, string> UserPasswords { get; } = new ConcurrentDictionary<string, string>();

        public static Settings Load(string[] args)
        {
            var settings = new Settings();
            foreach (var property in typeof(Settings).GetProperties().Where(p => p.CanWrite))
            {
                var option = "--" + Dashed(property.Name).ToLowerInvariant();
                var value = Environment.GetEnvironmentVariable("GATEWAY_" + Dashed(property.Name).Replace('-', '_').ToUpperInvariant());
                var index = Array.IndexOf(args, option);
                if (index >= 0 && index + 1 < args.Length)
                    value = args[index + 1];
                if (value != null)
                    property.SetValue(settings, Convert.ChangeType(value, property.PropertyType));
            }

            foreach (var pair in settings.Users.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(':', 2);
                settings.UserPasswords[parts[0].Trim()] = parts.Length > 1 ? parts[1] : string.Empty;
            }

            Directory.CreateDirectory(settings.DataDir);
            return settings;
        }

        public bool CheckUser(string user, string password) =>
            user != null && UserPasswords.TryGetValue(user, out var expected) && expected == password;

        public string Describe() => string.Join(" ", typeof(Settings).GetProperties()
            .Where(p => p.CanWrite).Select(p => $"--{Dashed(p.Name).ToLowerInvariant()} {p.GetValue(this)}"));

        private static string Dashed(string name) =>
            string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) ? "-" + c : c.ToString()));
    }
}
