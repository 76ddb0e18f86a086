/*
 * Builds comma-separated key=value parameter lists for header text, and turns spaced hex strings
 * into byte arrays. The three AppendIfNotNull overloads chain down to the five-argument one, which
 * by default quotes values and uses ", " as the separator.
 */
using System.Collections.Generic;

namespace LanteVio
{
    public static class Common
    {
        public static string AppendIfNotNull(string original, string key, string value)
        {
            return AppendIfNotNull(original, key, value, false);
        }
        public static string AppendIfNotNull(string original, string key, string value, bool disableQuote)
        {
            return AppendIfNotNull(original, key, value, disableQuote, ", ");
        }
        /// <summary>
        /// A null value returns original unchanged, while an empty value is still added as key="".
        /// Example: original a="1", key b, value 2 gives a="1", b="2"; with disableQuote it gives
        /// a="1", b=2.
        /// </summary>
        public static string AppendIfNotNull(string original, string key, string value, bool disableQuote, string itemSeperator)
        {
            if (value == null)
                return original;

            string append = disableQuote
                            ? key + "=" + value
                            : key + "=\"" + value + "\"";

            if (string.IsNullOrEmpty(original))
                return append;

            return original + itemSeperator + append;
        }
        public static byte[] ConvertHexString(string hex)
        {
            var data = new List<byte>();

            var builder = new Queue<char>();

            // Spaces are removed before pairing, so "0A 1B" and "0A1B" both give two bytes.
            foreach (var singleChar in hex)
                if (singleChar != ' ')
                    builder.Enqueue(singleChar);

            // Characters are taken two at a time. An odd trailing character stays in the queue and
            // is ignored, and a non-hex pair makes byte.Parse throw FormatException.
            while (builder.Count >= 2)
                data.Add(GetHexByte(builder.Dequeue().ToString() + builder.Dequeue().ToString()));

            return data.ToArray();
        }
        public static byte GetHexByte(string hex)
        {
            return byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
        }

    }
}
