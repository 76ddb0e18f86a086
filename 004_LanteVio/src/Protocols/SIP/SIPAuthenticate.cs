/*
 * Holds the fields of a Digest challenge or credentials header as used by SIP. Parse reads a
 * header value into the properties, and Authentificate answers a parsed challenge with a new
 * instance whose Response is computed from user name, password, method and URI. ToString writes an
 * instance back out as header text. The response is the digest without qop: the MD5 of
 * "user:realm:password", the MD5 of "method:uri", and then the MD5 of those two joined around the
 * nonce, each in lowercase hex.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace LanteVio.Protocols.SIP
{
    public class SIPAuthenticate
    {
        #region Construction / Destruction
        public SIPAuthenticate()
        {
        }
        #endregion

        #region public Methods

        /// <summary>
        /// Only set fields are written, in a fixed order, after "Digest ". Algorithm and qop go out
        /// unquoted and the rest quoted, and only the user name is escaped. Example: user u, realm
        /// r and algorithm MD5 give Digest username="u", realm="r", algorithm=MD5.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            result = Common.AppendIfNotNull(result, "username", Escape(UserName));
            result = Common.AppendIfNotNull(result, "realm", Realm);
            result = Common.AppendIfNotNull(result, "nonce", Nonce);
            result = Common.AppendIfNotNull(result, "uri", Uri);
            result = Common.AppendIfNotNull(result, "response", Response);
            result = Common.AppendIfNotNull(result, "algorithm", Algorithm, true);
            result = Common.AppendIfNotNull(result, "stale", Stale);
            result = Common.AppendIfNotNull(result, "opaque", Opaque);
            result = Common.AppendIfNotNull(result, "qop", Qop, true);

            return "Digest " + result;
        }
        /// <summary>
        /// Realm, nonce and opaque come from this challenge. Qop, stale and the challenge's
        /// algorithm are not carried over, and the algorithm is always written as MD5. The user
        /// name is stored unescaped, and only ToString escapes it.
        /// </summary>
        public SIPAuthenticate Authentificate(string userName, string password, string uri, string method)
        {
            var result = new SIPAuthenticate();
            result.UserName = userName;
            result.Realm = Realm;
            result.Nonce = Nonce;
            result.Uri = uri;
            result.Algorithm = "MD5";
            result.Opaque = Opaque;
            result.BuildResponse(password, method);
            return result;
        }
        #endregion


        #region Properties

        public string Realm
        {
            get;
            set;
        }
        public string Algorithm
        {
            get;
            set;
        }
        public string Nonce
        {
            get;
            set;
        }
        public string Uri
        {
            get;
            set;
        }
        public string Response
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        public string Stale
        {
            get;
            set;
        }
        public string Opaque
        {
            get;
            set;
        }
        public string Qop
        {
            get;
            set;
        }
        #endregion

        #region Statics

        /// <summary>
        /// Puts a backslash before each backslash and double quote so the value can sit inside
        /// quotes; for example, a"b\c becomes a\"b\\c.
        /// </summary>
        public static string Escape(string str)
        {
            if (str == null)
                return null;

            string result = "";
            foreach (char c in str)
            {
                if (c == '\\')
                    result += "\\\\";
                else if (c == '"')
                    result += "\\\"";
                else
                    result += c;
            }
            return result;
        }

        private void BuildResponse(string password, string method)
        {
            Response = SIPAuthenticate.BuildDigest(UserName, password, Realm, Nonce, method, Uri);
        }
        /// <summary>
        /// Splits at spaces and commas outside double quotes, keeping the quotes and any backslash
        /// escapes in the parts. Example: Digest realm="a, b",nonce="x" yields Digest, realm="a, b"
        /// and nonce="x". Empty parts from runs of separators are dropped.
        /// </summary>
        private static List<string> SplitParameters(string input)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                // Inside quotes, a backslash and the character after it are copied as a pair, so
                // an escaped quote doesn't end the quoted value.
                if (inQuotes && c == '\\' && i + 1 < input.Length)
                {
                    current.Append(c).Append(input[++i]);
                    continue;
                }
                if (c == '"')
                    inQuotes = !inQuotes;
                if (!inQuotes && (c == ' ' || c == ','))
                {
                    if (current.Length > 0)
                        parts.Add(current.ToString());
                    current.Length = 0;
                }
                else
                    current.Append(c);
            }
            if (current.Length > 0)
                parts.Add(current.ToString());
            return parts;
        }
        /// <summary>
        /// Splits on spaces and commas outside quoted values. Each part is split at its first '=',
        /// and unknown keys are only logged.
        /// </summary>
        public static SIPAuthenticate Parse(string input)
        {
            var result = new SIPAuthenticate();
            foreach (var pair in SplitParameters(input))
            {
                var splitted = pair.Split(new char[] { '=' }, 2);
                // Parts without '=', such as the leading Digest scheme word, are skipped.
                if (splitted.Length == 2)
                {
                    string value = splitted[1];
                    // Only the outer quotes are removed; backslash escapes inside the value are
                    // left as they are.
                    if (value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
                        value = value.Substring(1, value.Length - 2);

                    // Key names are matched case-sensitively.
                    switch (splitted[0])
                    {
                        case "username":
                            result.UserName = value;
                            break;
                        case "realm":
                            result.Realm = value;
                            break;
                        case "algorithm":
                            result.Algorithm = value;
                            break;
                        case "response":
                            result.Response = value;
                            break;
                        case "uri":
                            result.Uri = value;
                            break;
                        case "nonce":
                            result.Nonce = value;
                            break;
                        case "stale":
                            result.Stale = value;
                            break;
                        case "opaque":
                            result.Opaque = value;
                            break;
                        case "qop":
                            result.Qop = value;
                            break;

                        default:
                            Console.WriteLine("unknown " + pair);
                            break;
                    }
                }
            }

            // A qop other than "auth" is kept but only warned about; Authentificate does not use
            // qop.
            if (result.Qop != null && result.Qop != "auth")
                Console.WriteLine("WARNING unsupported qop: " + result.Qop);

            return result;
        }

        private static string BuildDigest(string username, string password, string realm, string nonce, string method, string uri)
        {
            var hash1 = HashString(username + ":" + realm + ":" + password);
            var hash2 = HashString(method + ":" + uri);

            var response = HashString(hash1 + ":" + nonce + ":" + hash2);
            return response;
        }
        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters. X2 gives two digits
        /// per byte, so leading zeros are kept.
        /// </summary>
        private static string HashString(string input)
        {
            var md5 = new MD5CryptoServiceProvider();
            var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            string result = "";
            foreach (var hashByte in hashBytes)
                result += hashByte.ToString("X2").ToLower();
            return result;
        }
        #endregion
    }
}
