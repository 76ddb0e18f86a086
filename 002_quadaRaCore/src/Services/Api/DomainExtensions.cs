/*
 * Parses gateway address strings by plain string search. CreateApiBaseUrl asks GetProtocol and
 * GetPort, strips both with RemoveProtocol and RemovePort, and joins protocol, host, port and path
 * again. These four helpers give null for a null input. The remaining helpers match device types,
 * compare credentials, and convert the password between string and SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// Splits what a user types as a gateway address ("https://host:8443", "host:80", "host") into
    /// its protocol, host and port, and builds the API address from it.
    /// </summary>
    public static class DomainExtensions
    {
        private const string ProtocolSeparator = "://";

        /// <summary>
        /// Without a protocol, port 80 means http and anything else https.
        /// </summary>
        public static string CreateApiBaseUrl(this string domain, string path)
        {
            var protocol = domain.GetProtocol() ?? (domain.GetPort() == 80 ? "http" : "https");
            var port = domain.GetPort();
            return $"{protocol}://{domain.RemoveProtocol().RemovePort()}{(port.HasValue ? ":" + port : "")}{path}";
        }

        public static string GetProtocol(this string domain)
        {
            var index = domain?.IndexOf(ProtocolSeparator, StringComparison.Ordinal) ?? -1;
            // The index must be above zero, so "://host" names no protocol.
            return index > 0 ? domain.Substring(0, index).ToLowerInvariant() : null;
        }

        public static string RemoveProtocol(this string domain)
        {
            var index = domain?.IndexOf(ProtocolSeparator, StringComparison.Ordinal) ?? -1;
            // Unlike GetProtocol, index zero counts here, so a leading "://" is still removed.
            return index >= 0 ? domain.Substring(index + ProtocolSeparator.Length) : domain;
        }

        /// <summary>
        /// Returns null when the address names no port.
        /// </summary>
        public static int? GetPort(this string domain)
        {
            // Only the text before the first slash is searched, so a colon in a path is never
            // taken as a port. "host:abc" fails TryParse and yields null.
            var host = domain.RemoveProtocol()?.Split('/')[0];
            var index = host?.LastIndexOf(':') ?? -1;
            return index >= 0 && int.TryParse(host.Substring(index + 1), out var port) ? port : (int?)null;
        }

        /// <summary>
        /// Keeps the protocol; a path after the host is dropped with the port.
        /// </summary>
        public static string RemovePort(this string domain)
        {
            if (domain?.GetPort() == null)
                return domain;

            var protocol = domain.GetProtocol();
            var host = domain.RemoveProtocol().Split('/')[0];
            // GetPort already found a parsable number after the last colon, so the colon exists
            // here: "host:80" becomes "host".
            host = host.Substring(0, host.LastIndexOf(':'));
            return protocol == null ? host : protocol + ProtocolSeparator + host;
        }

        public static bool IsGateway(this string deviceType)
        {
            // A case-insensitive substring match; for a null type the lifted comparison is false.
            return deviceType?.IndexOf("gateway", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsMediaCoupler(this string deviceType)
        {
            return deviceType?.IndexOf("coupler", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool HasSameCredentials(this IAccount account, string domain, string username)
        {
            // Domains are compared through DomainConverter.DomainsEqual, usernames exactly with
            // case; a null account never matches.
            return account != null && DomainConverter.DomainsEqual(account.Domain, domain) && account.Username == username;
        }

        public static SecureString AsSecureString(this string text)
        {
            var secure = new SecureString();
            // Null text gives an empty SecureString. MakeReadOnly below makes any later AppendChar
            // throw.
            foreach (var c in text ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string AsString(this SecureString secure)
        {
            if (secure == null)
                return null;

            // The characters are copied into an unmanaged buffer, and the finally block zeroes and
            // frees it even if building the string throws.
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
