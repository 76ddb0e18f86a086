/*
 * Represents one SIP dialog built from its INVITE, for either direction, and sends in-dialog
 * requests and responses through a send delegate. The constructor picks the local and remote
 * parties by subtype and reduces the remote URI to user@host. BuildRequest uses that URI as the
 * request target, together with the recorded routes and a CSeq counted up from the INVITE's.
 * IsActive and IsFinished, set by Accept and Bye, decide what EndCall sends.
 */
namespace LanteVio.Protocols.SIP
{
	using System;
	using SDP;
	using System.Linq;
	using System.Threading;
	using System.Collections.Generic;

	public abstract class SIPCall
	{
		private readonly SIPClient.SendMessageDelegate _SendMessage;
		internal readonly SIPRequestBuilder _RequestBuilder;
		protected readonly SIPMessage _InviteMessage;
		private int _Seq;
		protected readonly string _RemoteUri;
		protected readonly List<string> _Routes = new List<string>();

		internal SIPCall(SIPMessage inviteMessage, SIPClient.SendMessageDelegate sendMessage,
			SIPRequestBuilder requestBuilder)
		{
			_InviteMessage = inviteMessage;
			_SendMessage = sendMessage;
			_RequestBuilder = requestBuilder;

			// An incoming call answers as the INVITE's To party and sends requests to its Contact.
			// An outgoing call is the From party and targets the To address.
			if (this is SIPCallIncomming)
			{
				LocalContact = _InviteMessage.To;
				RemoteContact = _InviteMessage.From;
				_RemoteUri = _InviteMessage.Contact;
			}

			if (this is SIPCallOutgoing)
			{
				LocalContact = _InviteMessage.From;
				RemoteContact = _InviteMessage.To;
				_RemoteUri = RemoteContact;
			}

			try
			{
				// Example: "<sip:bob@h:5070;transport=tcp>" becomes
				// "sip:bob@h:5070;transport=tcp". It then loses ";transport=tcp", then ":5070",
				// and finally the "sip:" prefix, leaving "bob@h".
				int indexBeg = _RemoteUri.IndexOf('<');

				if (indexBeg >= 0)
				{
					indexBeg += 1;
					int indexEnd = _RemoteUri.IndexOf('>', indexBeg);
					if (indexEnd < 0)
						indexEnd = _RemoteUri.Length - indexBeg;

					int count = (indexEnd - indexBeg);

					_RemoteUri = _RemoteUri.Substring(indexBeg, count);
				}

				indexBeg = _RemoteUri.LastIndexOf(';');

				if (indexBeg >= 0)
				{
					_RemoteUri = _RemoteUri.Remove(indexBeg).Trim();
				}
				else
				{
					_RemoteUri = _RemoteUri.Trim();
				}

				indexBeg = _RemoteUri.LastIndexOf(':');

				if (indexBeg > 3) // index 3 is the colon of "sip:", not a port
				{
					_RemoteUri = _RemoteUri.Remove(indexBeg).Trim();
				}
				else
				{
					_RemoteUri = _RemoteUri.Trim();
				}

				_RemoteUri = _RemoteUri.Substring(4);
			}
			catch (ArgumentOutOfRangeException)
			{
				// A string too short for Substring(4) ends here with only a trim, keeping whatever
				// the earlier steps already removed.
				_RemoteUri = _RemoteUri.Trim();
			}

			_Routes = new List<string>(_InviteMessage.RecordRoute);
		}

		protected void Send(SIPMessage message)
		{
			_SendMessage(message, null);
		}

		protected SIPMessage BuildRequest(SIPMessage.SIPCommand command)
		{
			SIPMessage retMessage = _RequestBuilder.BuildRequest(command, CallID, _RemoteUri);
			retMessage.To = RemoteContact;
			// Appends the builder's tag only when the local party has none yet, so the dialog
			// keeps a single local tag.
			retMessage.From = LocalContact.Contains(";tag=") ? LocalContact : LocalContact + ";tag=" + _RequestBuilder.Tag;
			retMessage.CallID = CallID;
			retMessage.CSeq = GetNextCSeqID() + " " + SIPMessage.SIPCommandToString(command);
			retMessage.Route = _Routes;

			return retMessage;
		}

		protected int GetNextCSeqID()
		{
			// A thread-safe counter offset by the INVITE's number. With INVITE CSeq 1, the first
			// request gets 2 and the next gets 3.
			return Interlocked.Increment(ref _Seq) + _InviteMessage.CSeqID;
		}

		public string CallID { get { return _InviteMessage.CallID; } }
		public string RemoteContact { get; internal set; }
		public string LocalContact { get; internal set; }
		public bool IsActive { get; internal set; }
		public bool IsFinished { get; internal set; }

		public void SendMessage(string text)
		{
			SIPMessage msg = BuildRequest(SIPMessage.SIPCommand.Message);
			msg.SetTextBody(text);

			Send(msg);
		}

		public void SendDTMF(string keys)
		{
			string sendUp = keys;
			foreach (char c in sendUp)
			{
				SendDTMF(c);
			}
		}

		public void SendDTMF(char key)
		{
			SIPMessage msg = BuildRequest(SIPMessage.SIPCommand.Info);
			msg.SetDTMFBody(key);

			Send(msg);
		}

		public void Bye()
		{
			// The flags are set before sending, so a later EndCall sends nothing more.
			IsActive = false;
			IsFinished = true;

			SIPMessage sipMessage = BuildRequest(SIPMessage.SIPCommand.Bye);
			Send(sipMessage);
		}

		public void EndCall()
		{
			// An active call ends with a BYE. A call that is neither active nor finished is
			// declined if incoming or cancelled if outgoing. A finished call sends nothing.
			if (IsActive)
				Bye();
			else if (!IsFinished)
			{
				if (this is SIPCallIncomming)
					((SIPCallIncomming)this).Declined();
				else if (this is SIPCallOutgoing)
					((SIPCallOutgoing)this).CancelCall();
			}
		}

		public void HandleMessage(SIPMessage message)
		{
			// Messages without a status, such as requests, leave the last status unchanged.
			if (message.Status != SIPStatus.None)
				Status = message.Status;
		}

		public SIPStatus Status { get; private set; }

		public void Accept(SDPPacket sdp)
		{
			IsActive = true;
			SIPMessage okResponse = _RequestBuilder.BuildResponseTo(_InviteMessage, SIPStatus.Ok);
			okResponse.SetSDPBody(sdp);

			Send(okResponse);
		}

		public void SendSessionProgress(SDPPacket sdp)
		{
			SIPMessage response = _RequestBuilder.BuildResponseTo(_InviteMessage, SIPStatus.SessionProgress);
			// Reuses the INVITE's CSeq number as RSeq, and Require 100rel asks the peer to
			// acknowledge this provisional reply.
			response.RSeq = response.CSeqID.ToString();
			response.Require = "100rel";
			response.SetSDPBody(sdp);

			Send(response);
		}
	}
}
