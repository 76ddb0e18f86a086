/*
 * Builds outgoing SIP requests and responses for one account, holding its ID, server name,
 * optional unique ID and a tag created once per builder. Requests and responses both carry a
 * Contact built from LocalEndPoint, which must be set before either is built. Responses copy the
 * incoming message's Via and Record-Route so they travel back the way the request came.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LanteVio.Protocols.SIP
{
	internal class SIPRequestBuilder
	{
		public SIPRequestBuilder(string sipId, string serverName, string uniqueId = null)
		{
			_SipID = sipId;
			_ServerName = serverName;
			_UniqueId = uniqueId;
			_Generator = new SIPGenerator();
			// One tag for the builder's whole lifetime. It goes on the From of every request and
			// on the To of responses that lack a tag.
			Tag = _Generator.CreateTag();
		}
		public const string StackUserAgent = "LANTEVIO.com SIP-Stack";
		private readonly string _ServerName;
		private readonly string _UniqueId;
		private readonly string _SipID;
		private readonly SIPGenerator _Generator;
		private IPEndPoint _LocalEndPoint;
		public IPEndPoint LocalEndPoint { get { return _LocalEndPoint; } set { _LocalEndPoint = value; } }
		public string Tag { get; }
		public SIPGenerator Generator { get { return _Generator; } }

		public SIPMessage BuildRequest(SIPMessage.SIPCommand cmd, string callID)
		{
			return BuildRequest(cmd, callID, _ServerName);
		}

		public SIPMessage BuildRequest(SIPMessage.SIPCommand cmd, string callID, string uri)
		{
			var message = new SIPMessage();

			if(!uri.StartsWith("sip:"))
				uri = "sip:" + uri;
			
			message.SetCommand(cmd, uri);

			// Each request gets a fresh branch. From and To both name this account at the server,
			// and SIPCall overrides them for in-dialog requests.
			message.Via = new List<string> { string.Format("SIP/2.0/TCP {0}:{1};branch={2}", _LocalEndPoint.Address, _LocalEndPoint.Port, _Generator.CreateBranch()) };
			message.From = "<sip:" + _SipID + "@" + _ServerName + ">;tag=" + Tag;
			message.To = "<sip:" + _SipID + "@" + _ServerName + ">";
			message.CallID = callID;
			message.Contact = BuildContact();
			message.MaxForwards = "70";

			return message;
		}

		public SIPMessage BuildResponseTo(SIPMessage incomming)
		{
			var retMessage = new SIPMessage
				{
					Via = new List<string>(incomming.Via),
					RecordRoute = new List<string>(incomming.RecordRoute),
					From = incomming.From,
					To = incomming.To.Contains(";tag=") ? incomming.To : incomming.To + ";tag=" + Tag,
					CallID = incomming.CallID,
					CSeq = incomming.CSeq,
					UserAgent = StackUserAgent,
					Allow = incomming.Allow,
					Contact = BuildContact(),
					ContentLength = 0
				};

			for (int index = 0; index < retMessage.Via.Count; index++)
			{
				// Only ";rport;" followed by more parameters is rewritten, e.g. ";rport;branch=x"
				// becomes ";rport=5060;branch=x". A trailing ";rport" stays as it is.
				retMessage.Via[index] = retMessage.Via[index].Replace(";rport;", ";rport=5060;");
			}
			return retMessage;
		}

		private string BuildContact()
		{
			// Produces "<sip:ID@IP:PORT;transport=tcp>", with ";guid=" and the unique ID added
			// before the '>' when one was given.
			string retString = string.Format("<sip:{0}@{1}:{2}", _SipID, _LocalEndPoint.Address, _LocalEndPoint.Port);
			retString += ";transport=tcp";

			if (!string.IsNullOrEmpty(_UniqueId))
				retString += ";guid=" + _UniqueId;

			retString += ">";
			return retString;
		}

		public SIPMessage BuildResponseTo(SIPMessage incomming, SIPStatus status)
		{
			var retMessage = BuildResponseTo(incomming);
			retMessage.Status = status;
			retMessage.CSeq = incomming.CSeq;

			return retMessage;
		}

		public SIPMessage OkResponseTo(SIPMessage incomming)
		{
			return BuildResponseTo(incomming, SIPStatus.Ok);
		}

		public SIPMessage TryingResponseTo(SIPMessage incomming)
		{
			return BuildResponseTo(incomming, SIPStatus.Trying);
		}

		public SIPMessage RingingResponseTo(SIPMessage incomming)
		{
			return BuildResponseTo(incomming, SIPStatus.Ringing);
		}

		public SIPMessage BusyResponseTo(SIPMessage incomming)
		{
			return BuildResponseTo(incomming, SIPStatus.BusyHere);
		}

		public SIPMessage RequestTerminatedResponseTo(SIPMessage incomming)
		{
			return BuildResponseTo(incomming, SIPStatus.RequestTerminated);
		}
	}
}
