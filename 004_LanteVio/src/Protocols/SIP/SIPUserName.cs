/*
 * Percent-escapes and unescapes the user part of a SIP address. Letters, digits and the listed
 * unreserved and reserved marks pass through unchanged. Any other character is written as its
 * UTF-8 bytes in uppercase %XX hex, so a space becomes "%20" and '%' itself becomes "%25".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LanteVio.Protocols.SIP
{
	public static class SIPUserName
	{
		readonly static List<char> ValidChars = GetValidChars();

		private static List<char> GetValidChars()
		{
			char[] unreserved = { '-', '_', '.', '!', '~', '*', '\'', '(', ')' };

			char[] reserved = { '&', '=', '+', '$', ',', ';', '?', '/' };

			var escapedChars = new List<char>();

			for (char c = 'a'; c <= 'z'; c++)
			{
				escapedChars.Add(c);
			}

			for (char c = 'A'; c <= 'Z'; c++)
			{
				escapedChars.Add(c);
			}

			for (char c = '0'; c <= '9'; c++)
			{
				escapedChars.Add(c);
			}

			escapedChars.AddRange(unreserved);
			escapedChars.AddRange(reserved);

			return escapedChars;
		}

		public static string EscapeUserName(string userName)
		{
			string retString = "";

			foreach (char c in userName)
			{
				if (ValidChars.Contains(c))
				{
					retString += c;
				}
				else
				{
					foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
					{
						retString += "%" + b.ToString("X2");
					}
				}
			}

			return retString;
		}

		public static string UnEscapeUserName(string userName)
		{
			var userNameQueue = new Queue<char>(userName);
			var retString = new StringBuilder();

			while (userNameQueue.Count > 0)
			{
				char c = userNameQueue.Dequeue();
				if (c == '%')
				{
					// A '%' with fewer than two characters after it throws.
					if (userNameQueue.Count < 2)
						throw new ArgumentOutOfRangeException();
					string s = string.Format("{0}{1}", userNameQueue.Dequeue(), userNameQueue.Dequeue());
					// Each %XX becomes one char with that code, so "%C3%A9" yields two chars
					// rather than the single character EscapeUserName encoded. Digits that are not
					// hex make int.Parse throw a FormatException.
					retString.Append((char) int.Parse(s, NumberStyles.HexNumber));
				}
				else
				{
					retString.Append(c);
				}
			}
			return retString.ToString();
		}
	}
}
