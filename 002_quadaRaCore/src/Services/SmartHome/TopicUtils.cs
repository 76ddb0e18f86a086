/*
 * String helpers for trailing /event and /command topic segments. AddSuffix replaces an existing
 * trailing suffix, so "a/b/command" stays "a/b/command".
 */
using System.Text.RegularExpressions;

namespace quadaRa.Core.Services.SmartHome
{
    public static class TopicUtils
    {
        public static string RemoveCommandOrEventSuffix(this string topic)
        {
            return Regex.Replace(Regex.Replace(topic, "/event$", ""), "/command$", "");
        }

        public static string AddSuffix(this string topic, string suffix)
        {
            return Regex.Replace(topic, "/(" + suffix + ")?$", "") + "/" + suffix;
        }
    }
}
