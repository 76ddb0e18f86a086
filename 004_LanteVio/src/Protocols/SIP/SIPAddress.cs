/*
 * Parses and prints SIP addresses of the form sip:user@host:port;params, which may be wrapped in
 * angle brackets with more parameters after the '>'. Parse reads a quoted count followed by
 * space-separated addresses and hands each one to ParseSingle. ParseSingle strips the brackets and
 * the trailing appendix, then ParseHostPart splits the user, host, port and host parameters.
 * ToString rebuilds the text, and GetHashCode and Equals use that text, so two addresses match
 * exactly when their printed forms do.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanteVio.Protocols.SIP
{
	public class SIPAddress
	{
		public string HostName { get; set; }
		public int HostPort { get; set; }
		public string HostAppendix { get; set; }
		public string Appendix { get; set; }
		public string UserName { get; set; }
		public bool HostPortSpecified { get; set; }

		/// <summary>
		/// Rebuilt on every read from HostAppendix. For example, "a=1;lr;b=2" gives {a:1, b:2},
		/// because items without exactly one '=' are skipped; a repeated key makes Add throw.
		/// </summary>
		public Dictionary<string, string> HostAppendixItems
		{
			get
			{
				var items = new Dictionary<string, string>();

				if (!string.IsNullOrEmpty(HostAppendix))
				{
					foreach (string item in HostAppendix.Split(';'))
					{
						string[] parsedItem = item.Split('=');

						if (parsedItem.Length == 2)
							items.Add(parsedItem[0], parsedItem[1]);
					}
				}

				return items;
			}
		}

		public string GetSipAddressString()
		{
			// Always prints the port, so a parsed address that had none shows 5060 here, although
			// ToString leaves the port out.
			return string.Format("sip:{0}@{1}:{2}", UserName, HostName, HostPort);
		}

		public string GetAddressString()
		{
			return string.Format("{0}:{1}", HostName, HostPort);
		}

		/// <summary>
		/// Example: user "a", host "h", specified port 5070, HostAppendix "t=1" and Appendix "x=2"
		/// give "&lt;sip:a@h:5070;t=1&gt;;x=2". Brackets are added only when Appendix is set.
		/// </summary>
		public override string ToString()
		{
			string addressString = "sip:";
			if (!string.IsNullOrEmpty(UserName))
				addressString += UserName + "@";
			addressString += HostName;
			if (HostPortSpecified)
				addressString += ":" + HostPort;
			if (!string.IsNullOrEmpty(HostAppendix))
				addressString += ";" + HostAppendix;
			if (!string.IsNullOrEmpty(Appendix))
				addressString = "<" + addressString + ">;" + Appendix;
			return addressString;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Compares with the other object's ToString, so a plain string holding the same text
			// also counts as equal.
			return ToString().Equals(obj.ToString());
		}

		private static SIPAddress ParseHostPart(string input)
		{
			const string sipProtocolString = "sip:";

			if (!input.StartsWith(sipProtocolString, StringComparison.Ordinal))
				return null;

			// With no '@' there is no user name. With more than one '@', hostAndParametersSplit
			// stays null and the method returns null.
			var userSplit = input.Substring(sipProtocolString.Length).Split('@');

			string userName = null;
			string[] hostAndParametersSplit = null;
			if (userSplit.Length == 1)
			{
				userName = null;
				hostAndParametersSplit = userSplit[0].Split(';');
			}
			if (userSplit.Length == 2)
			{
				userName = userSplit[0];
				hostAndParametersSplit = userSplit[1].Split(';');
			}

			if (hostAndParametersSplit == null || hostAndParametersSplit.Length < 1)
				return null;

			var hostPortSplit = hostAndParametersSplit[0].Split(':');

			if (hostPortSplit.Length < 1)
				return null;

			string host = hostPortSplit[0];
			string port;
			bool hostPortSpecified;
			// Example: "sip:bob@h:5070;a=1;b=2" gives user "bob", host "h", port 5070 marked as
			// specified, and HostAppendix "a=1;b=2". Without ":5070" the port falls back to 5060
			// and stays unspecified.
			if (hostPortSplit.Length >= 2)
			{
				port = hostPortSplit[1];
				hostPortSpecified = true;
			}
			else
			{
				port = "5060";
				hostPortSpecified = false;
			}
			string hostParameters = "";
			for (int ni = 1; ni < hostAndParametersSplit.Length; ni++)
			{
				if (hostParameters == "")
					hostParameters = hostAndParametersSplit[ni];
				else
					hostParameters += ";" + hostAndParametersSplit[ni];
			}

			// A port that is not numeric makes int.Parse throw a FormatException instead of
			// returning null.
			return new SIPAddress
				{
					HostName = host,
					HostPort = int.Parse(port),
					HostAppendix = hostParameters,
					HostPortSpecified = hostPortSpecified,
					UserName = userName
				};
		}

		public static SIPAddress ParseSingle(string input)
		{
			const string appendixStartChars = "<sip:";
			const string appendixEndChars = ">";
			int appendixEndIndex = input.IndexOf(appendixEndChars, StringComparison.Ordinal);
			// Input that does not start with "<sip:" goes straight to ParseHostPart. Bracketed
			// input with no '>' gives null.
			if (!input.StartsWith(appendixStartChars, StringComparison.Ordinal))
				return ParseHostPart(input);

			if (appendixEndIndex < 0)
				return null;

			// Skips the leading '<' and stops before '>', e.g. "<sip:a@h>;x=1" gives host part
			// "sip:a@h" and appendix "x=1".
			string hostPart = input.Substring(1, appendixEndIndex - 1);
			string appendix = input.Substring(appendixEndIndex + appendixEndChars.Length);
			if (appendix.StartsWith(";", StringComparison.Ordinal))
				appendix = appendix.Substring(1);

			SIPAddress hostAddress = ParseHostPart(hostPart);
			if (hostAddress == null)
				return null;
			hostAddress.Appendix = appendix;
			return hostAddress;
		}

		/// <summary>
		/// Expects a quoted count, a quote and a space, then exactly that many addresses, e.g.
		/// "\"2\" sip:a@h &lt;sip:b@h&gt;;x=1". Any mismatch returns an empty array.
		/// </summary>
		public static SIPAddress[] Parse(string input)
		{
			if (input == null)
				return new SIPAddress[0];

			int indexStart = input.IndexOf('"');

			if (indexStart == -1)
				return new SIPAddress[0];

			int indexEnd = input.IndexOf("\" ", indexStart + 1, StringComparison.Ordinal);

			if (indexEnd == -1)
				return new SIPAddress[0];

			string lengthString = input.Substring(indexStart + 1, indexEnd - indexStart - 1);

			int responseLength;
			if (!int.TryParse(lengthString, out responseLength))
				return new SIPAddress[0];

			string[] splitted = input.Substring(indexEnd + 2).Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
			if (splitted.Length != responseLength)
				return new SIPAddress[0];

			var retList = new List<SIPAddress>();

			foreach (string item in splitted)
			{
				// An item that ParseSingle rejects is added as a null entry rather than skipped.
				retList.Add(ParseSingle(item));
			}
			return retList.ToArray();
		}

		public static string ExtractName(string contact)
		{
			const string sipProtocolString = "<sip:";
			// Returns the user part between "<sip:" and the next '@', so "\"Bob\" <sip:bob@h>"
			// gives "bob". Returns null when either marker is missing.
			int result = contact.IndexOf(sipProtocolString, StringComparison.Ordinal);
			if (result == -1)
				return null;

			int result2 = contact.IndexOf("@", result, StringComparison.Ordinal);
			if (result2 == -1)
				return null;

			return contact.Substring(result + sipProtocolString.Length, result2 - result - sipProtocolString.Length);
		}
	}
}
