/*
 * Runs a SIP user agent over the persistent TCP connection, with two worker threads that wait on
 * _Connected. ReceiveRun reads messages and passes them to OnMessage, which sends requests to
 * OnCommand and responses to OnStatus; these answer through _Sender and raise the public events.
 * Every outgoing message goes through Send, which numbers it, records it in _MessageHistory so
 * that responses can be matched to it, and queues it for SendRun. SendRun writes the queue in
 * batches and re-registers before half of Expire has passed. The connection's OnConnected and
 * OnDisconnected handlers reset the history and registration time and gate both threads.
 */
using LanteVio.Protocols.SDP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LanteVio.Protocols.SIP
{
	public class SIPClient : IDisposable
	{
		internal delegate SIPMessage BuildRequestDelegate(SIPMessage.SIPCommand cmd, string callID);
		internal delegate void SendMessageDelegate(SIPMessage message, MessageContext context = null);
		public delegate void OnStatusChangedDelegate(Status status);
		public delegate void LogDelegate(string message, SIPEvents.LogLevels level);

		/// <summary>
		/// NotRegistered and ConnectionError share values with Connecting and Forbidden, so
		/// UpdateStatus cannot tell them apart and raises no change between them.
		/// </summary>
		public enum Status
		{
			Connecting,
			Connected,
			Registered,
			ConnectionTimeout,
			Disconnected,
			InvalidLogin,
			Forbidden,
			NotRegistered = Connecting,
			ConnectionError = Forbidden,
		}

		public SIPEvents.LogLevels LogLevel { get; set; } = SIPEvents.LogLevels.Error;
		/// <summary>
		/// Registration lifetime in seconds, passed to SendRegister; Dispose sets it to 0 to
		/// unregister.
		/// </summary>
		public int Expire { get; set; } = 60;

		public event SIPEvents.SipEarlyMediaDelegate OnEarlyMedia;
		public event SIPEvents.SipInviteDelegate OnInvite;
		public event SIPEvents.SipReInviteDelegate OnReInvite;
		public event SIPEvents.SipEndDelegate OnEnd;
		public event SIPEvents.SipAcceptDelegate OnAccept;
		public event SIPEvents.SipInfoDelegate OnInfo;
		public event SIPEvents.SipDtmfDelegate OnDtmf;
		public event SIPEvents.SipMessageDelegate OnTextMessage;
		public event SIPEvents.LogDelegate OnLog;
		public event OnStatusChangedDelegate OnStatusChange;

		public Status CurrentStatus { get { return _CurrentStatus; } }
		public bool Enabled { set { Log("Connection enabled=" + value, SIPEvents.LogLevels.Info); _Connection.Enabled = value; } }
		public string SipID { get { return _SipID; } }
		public int OpenCallCount { get { return _CallHistory.OpenCalls; } }
		public int OpenMessageCount { get { return _MessageHistory.OpenMessages; } }
		public System.Net.IPEndPoint LocalEndPoint { get { return _LocalEndPoint; } }

		private SIPConnection _SipConnection;
		private Thread _RecieveThread, _SendThread;
		private Status _CurrentStatus;

		private readonly string _UserName, _SipID, _Password, _UniqueId, _ServerName;
		private readonly int _ServerPort;
		private System.Net.IPEndPoint _LocalEndPoint;
		private readonly SIPSender _Sender;
		private readonly PersistentConnection _Connection;
		private readonly SIPRequestBuilder _RequestBuilder;

		public SIPClient(System.Net.IPAddress host, int port, string userName, string password, string uniqueId = null,
			SIPEvents.LogDelegate onLog = null, SIPEvents.LogLevels logLevel = SIPEvents.LogLevels.Error, System.Net.IPAddress serverAddress = null, bool ssl = false)
			: this(host.ToString(), port, userName, password, uniqueId, onLog, logLevel, serverAddress, ssl)
		{ }

		/// <summary>
		/// When serverAddress is given, it is the address dialled, while hostname is still given to
		/// the request builder and to SIPConnection.
		/// </summary>
		public SIPClient(string hostname, int port, string userName, string password, string uniqueId = null,
			SIPEvents.LogDelegate onLog = null, SIPEvents.LogLevels logLevel = SIPEvents.LogLevels.Error, System.Net.IPAddress serverAddress = null, bool ssl = false)
		{
			if (onLog != null) { OnLog += onLog; }
			LogLevel = logLevel;
			Log("new", SIPEvents.LogLevels.Info);
			_ServerName = hostname;
			_ServerPort = port;
			_UniqueId = uniqueId;
			_UserName = userName;
			_Password = password;
			_SipID = SIPUserName.EscapeUserName(userName);
			_RequestBuilder = new SIPRequestBuilder(_SipID, _ServerName, uniqueId);
			_Sender = new SIPSender(Send, _RequestBuilder);

			string address = hostname;
			if (serverAddress != null)
				address = serverAddress.ToString();
			_Connection = new PersistentConnection(address, _ServerPort, Log);
			// Resetting _LastRegister to MinValue makes SendRun register on its first pass, and
			// setting _Connected releases both worker threads.
			_Connection.OnConnected += (client) =>
			{
				_SipConnection = new SIPConnection(client, ssl, hostname);
				_LocalEndPoint = (System.Net.IPEndPoint)client.Client.LocalEndPoint;
				_RequestBuilder.LocalEndPoint = _LocalEndPoint;
				_MessageHistory.Clear();
				_LastRegister = DateTime.MinValue;
				_Connected.Set();
				UpdateStatus(Status.Connected);
			};
			_Connection.OnDisconnected += (client) =>
			{
				// Resetting _Connected parks both worker threads at their WaitOne until the next
				// connect.
				_Connected.Reset();
				_LastRegister = DateTime.MinValue;
				_MessageHistory.Clear();
				UpdateStatus(Status.Disconnected);
			};

			_RecieveThread = new Thread(ReceiveRun);
			_RecieveThread.Name = "SIP-Client ReceiveThread";
			_RecieveThread.Start();

			_SendThread = new Thread(SendRun);
			_SendThread.Name = "SIP-Client SendThread";
			_SendThread.Start();
		}

		private void UpdateStatus(Status status)
		{
			// Only a real change is logged and raised, so repeated reports of the same status are
			// silent.
			if (status != _CurrentStatus)
			{
				Log(string.Format("status changed from {0} to {1}", _CurrentStatus, status), SIPEvents.LogLevels.Info);
				_CurrentStatus = status;
				if (OnStatusChange != null)
					OnStatusChange(status);
			}
		}

		/// <summary>
		/// Order matters: the unregister goes out first, and the wait of up to one second lets its
		/// 200 OK set _UnregisteredEvent. Both events are then set so the threads blocked on them
		/// wake, see _ShouldRun false and return before the joins.
		/// </summary>
		public void Dispose()
		{
			Log("disposing", SIPEvents.LogLevels.Info);
			if (_CurrentStatus == Status.Registered)
			{
				Expire = 0;
				_Sender.SendUnregister();
			}
			_UnregisteredEvent.WaitOne(1000);
			_ShouldRun = false;
			_Connection.Dispose();
			_SenderEvent.Set();
			_Connected.Set();
			_RecieveThread.Join();
			_SendThread.Join();
		}
		private DateTime _LastRegister = DateTime.MinValue;
		private int _CSeq = 1;
		private bool _ShouldRun = true;

		private readonly Queue<SIPMessage> _MessagesToSend = new Queue<SIPMessage>();
		private readonly MessageHistory _MessageHistory = new MessageHistory();
		private readonly CallHistory _CallHistory = new CallHistory();

		private readonly System.Threading.ManualResetEvent _Connected = new System.Threading.ManualResetEvent(false);
		/// <summary>
		/// Starts signalled, so the first wait in SendRun returns at once; Send sets it to cut the
		/// one-second pause short.
		/// </summary>
		private readonly System.Threading.AutoResetEvent _SenderEvent = new System.Threading.AutoResetEvent(true);
		private readonly System.Threading.AutoResetEvent _UnregisteredEvent = new System.Threading.AutoResetEvent(false);

		/// <summary>
		/// Socket and IO errors are logged briefly as warnings, and an AggregateException is
		/// unpacked by logging each inner exception recursively.
		/// </summary>
		private void LogException(Exception ex, string context)
		{
			if (ex is System.Net.Sockets.SocketException)
				Log(context + " (SocketException): " + ((System.Net.Sockets.SocketException)ex).SocketErrorCode, SIPEvents.LogLevels.Warn);
			else if (ex is System.IO.IOException)
				Log(context + " (IOException): " + ((System.IO.IOException)ex).Message, SIPEvents.LogLevels.Warn);
			else if (ex is System.AggregateException)
			{
				Log(context + " (AggregateException):", SIPEvents.LogLevels.Warn);
				foreach (var e in ((System.AggregateException)ex).InnerExceptions)
					LogException(e, context);
			}
			else
				Log(context + ": " + ex.ToString(), SIPEvents.LogLevels.Error);
		}
		private void SendRun()
		{
			while (_ShouldRun)
			{
				SIPConnection currentConnection = null;
				try
				{
					_Connected.WaitOne();
					if (!_ShouldRun)
						break;
					var now = DateTime.Now;
					// With Expire 60 the delta is 30, so a new REGISTER goes out once more than 30
					// s have passed since the last one; with Expire 0 the floor gives 2 s.
					int minRegisterDelta = Math.Max(Expire / 2, 2); // min delay of 2s so that tests don't kill us.
					if ((now - _LastRegister).TotalSeconds > minRegisterDelta)
					{
						_LastRegister = now;
						_Sender.SendRegister(Expire);
					}
					var packagesToSend = new List<SIPMessage>();
					// The queue is copied and emptied under the lock so that Send can keep
					// enqueuing while this thread writes to the socket.
					lock (_MessagesToSend)
					{
						packagesToSend.AddRange(_MessagesToSend);
						_MessagesToSend.Clear();
					}
					currentConnection = _SipConnection;
					if (_ShouldRun && currentConnection.Client != null)
					{
						foreach (var package in packagesToSend)
							currentConnection.SipWriter.WriteMessage(package);
						if (packagesToSend.Count > 0)
							currentConnection.SipWriter.Flush();
						// Waiting up to one second means the registration check above runs roughly
						// every second even when nothing is queued.
						_SenderEvent.WaitOne(1000);
					}
				}
				catch (ObjectDisposedException)
				{
					_ShouldRun = false;
				}
				catch (Exception ex)
				{
					// Any write failure marks the client as dead, so the persistent connection
					// raises OnDisconnected at its next check and then reconnects.
					if (currentConnection != null)
						_Connection.InformDisconnected(currentConnection.Client);
					if (_ShouldRun)
					{
						System.Threading.Thread.Sleep(1);
						LogException(ex, "SendRun");
					}
				}
			}
		}
		private void ReceiveRun()
		{
			while (_ShouldRun)
			{
				SIPConnection currentConnection = null;
				try
				{
					_Connected.WaitOne();
					if (!_ShouldRun)
						break;
					currentConnection = _SipConnection;
					var msg = currentConnection.Client == null ? null : currentConnection.SipReader.ReadMessage();
					if (msg != null)
					{
						// Messages with an empty command line are logged and dropped rather than
						// dispatched.
						if (string.IsNullOrEmpty(msg.CommandRaw))
							Log("$received an message with an empty command", SIPEvents.LogLevels.Warn);
						else
							OnMessage(msg);
					}
				}
				catch (ObjectDisposedException)
				{
					_ShouldRun = false;
				}
				catch (Exception ex)
				{
					// This also runs when OnMessage rethrows, so a failure while handling one
					// message makes the connection count as lost.
					if (currentConnection != null)
						_Connection.InformDisconnected(currentConnection.Client);
					if (_ShouldRun)
					{
						System.Threading.Thread.Sleep(1);
						LogException(ex, "ReceiveRun");
					}
				}
			}
		}

		public void UnregisterOthers()
		{
			// Fetches the current bindings; OnStatus answers the 200 OK for this context by
			// unregistering the contacts it lists.
			_Sender.SendFetchBindings(MessageContext.Callees.UnregisterOthers);
		}

		private void UnregisterOlderSelfs()
		{
			// Needs a unique id, because OnStatus compares the guid of the returned contact with
			// it.
			if (!string.IsNullOrEmpty(_UniqueId))
				_Sender.SendFetchBindings(MessageContext.Callees.UnregisterOlderSelfs);
		}

		private void OnMessage(SIPMessage message)
		{
			try
			{
				// The call is looked up once and shared by both branches below, since one message
				// may parse as a command and also carry a status.
				var correspondingCall = _CallHistory.GetCall(message);
				Log("received: " + message.CommandRaw, SIPEvents.LogLevels.Debug);
				SIPMessage.SIPCommand command;
				try { command = message.Command; }
				catch { Log("unable to parse command: '" + message.CommandRaw + "'", SIPEvents.LogLevels.Error); throw; }
				if (command != SIPMessage.SIPCommand.Unknown)
				{
					Log("Command: " + command.ToString(), SIPEvents.LogLevels.Info);
					OnCommand(message, correspondingCall);
				}

				if (message.Status != SIPStatus.NoParse)
				{
					Log("Status: " + message.Status.ToString(), SIPEvents.LogLevels.Info);
					OnStatus(message, correspondingCall);
				}
			}
			catch (Exception ex)
			{
				Log(string.Format("exception {0} while handling {1}", ex, message.ToString()), SIPEvents.LogLevels.Error);
				// Rethrown after logging so that ReceiveRun's handler sees the failure.
				throw;
			}
		}
		private void OnCommand(SIPMessage message, SIPCall correspondingCall)
		{
			switch (message.Command)
			{
				default:
					return;
				case SIPMessage.SIPCommand.Ack:
					// The ACK for a final response is the point at which a finished call leaves
					// the history.
					if (correspondingCall != null && correspondingCall.IsFinished)
						_CallHistory.RemoveCall(correspondingCall);
					return;
				case SIPMessage.SIPCommand.Options:
					_Sender.SendOptions(message);
					return;
				// A new call gets Trying, is stored, and then Ringing once the handler has built
				// its answer; a known Call-ID is treated as a re-INVITE, and without a re-INVITE
				// handler it is refused as unavailable. A returned answer SDP is sent with
				// SendProgress.
				case SIPMessage.SIPCommand.Invite:
					if (OnInvite != null)
					{
						var call = _CallHistory.GetCall(message);
						SDPPacket answerSdp = null;
						SIPCallIncomming call_ = new SIPCallIncomming(message, Send, _RequestBuilder);
						if (call == null)
						{
							_Sender.SendTrying(message);
							_CallHistory.AddCall(call_);
							answerSdp = OnInvite(call_, SDPPacket.Parse(message.Body));
							_Sender.SendRinging(message);
						}
						else if (OnReInvite != null)
							OnReInvite(call_, SDPPacket.Parse(message.Body));
						else
						{
							_Sender.SendServiceUnavailable(message);
							break;
						}
						if (answerSdp != null)
						{
							_Sender.SendProgress(message, answerSdp);
						}
						break;
					}
					// With no OnInvite handler every INVITE is refused as unavailable.
					_Sender.SendServiceUnavailable(message);
					break;
				case SIPMessage.SIPCommand.Message:
					_Sender.SendAccepted(message);
					if (OnTextMessage != null)
						OnTextMessage(correspondingCall, message.Body);
					break;
				case SIPMessage.SIPCommand.Cancel:
					if (correspondingCall != null)
					{
						// The OK answers the CANCEL itself; the request-cancelled response closes
						// the pending INVITE.
						_Sender.SendOk(message);
						_Sender.SendRequestCancelled(message);
						correspondingCall.IsActive = false;
						_CallHistory.RemoveCall(correspondingCall);
						if (OnEnd != null) OnEnd(correspondingCall, SIPStatus.Invalid, message.GetEndReason());
					}
					else
						_Sender.SendCallLegTransactionDoesNotExist(message);
					break;
				case SIPMessage.SIPCommand.Bye:
					if (correspondingCall != null)
					{
						_Sender.SendOk(message);
						correspondingCall.IsActive = false;
						_CallHistory.RemoveCall(correspondingCall);
						if (OnEnd != null)
							OnEnd(correspondingCall, SIPStatus.Invalid, message.GetEndReason());
					}
					else
						_Sender.SendCallLegTransactionDoesNotExist(message);
					break;
				case SIPMessage.SIPCommand.Info:
					if (correspondingCall != null)
					{
						_Sender.SendOk(message);
						if (OnInfo != null)
							OnInfo(correspondingCall, message.ContentType, message.Body);
						if (message.ContentType == "application/dtmf-relay" && OnDtmf != null)
						{
							string signal = null;
							int duration = -1;
							const string strSignal = "Signal=", strDuration = "Duration=";
							// For a body "Signal=5\r\nDuration=160" this yields signal "5" and
							// duration 160; a missing or non-numeric Duration leaves -1, and
							// without a Signal line OnDtmf is not raised.
							foreach (var line in message.Body.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
							{
								if (line.StartsWith(strSignal, StringComparison.Ordinal))
									signal = line.Substring(strSignal.Length);
								int dur;
								if (line.StartsWith(strDuration, StringComparison.Ordinal) && int.TryParse(line.Substring(strDuration.Length), out dur))
									duration = dur;
							}
							if (signal != null)
								OnDtmf(correspondingCall, signal, duration);
						}
					}
					else
						_Sender.SendCallLegTransactionDoesNotExist(message);
					break;
				case SIPMessage.SIPCommand.Prack:
					_Sender.SendOk(message);
					break;
				case SIPMessage.SIPCommand.Subscribe:
					break;
				case SIPMessage.SIPCommand.Notify:
					break;
				case SIPMessage.SIPCommand.Register:
					break;
			}
		}

		private void OnStatus(SIPMessage message, SIPCall call)
		{
			MessageContext context;
			// Responses are matched to the request they answer through the sent-message history;
			// the context records why that request was sent.
			var request = _MessageHistory.GetRequestForResponse(message, out context);
			var code = (int)message.Status;
			if (request == null)
			{
				Log("request not found (cseq=" + message.CSeq + ")", SIPEvents.LogLevels.Warn);
				_Sender.SendCallLegTransactionDoesNotExist(message);
				return;
			}
			// Final responses (200 and up) end the transaction; provisional ones keep the request
			// so later responses still match.
			if (code >= 200)
				_MessageHistory.RemoveRequest(request);
			if (call != null)
				call.HandleMessage(message);
			bool notifyEnd = false;
			bool sendAck = false;
			// By default any 3xx to 6xx ends the call and is acknowledged; the cases below
			// override this.
			if (code >= 300 && code <= 699)
			{
				notifyEnd = true;
				sendAck = true;
			}
			switch (message.Status)
			{
				case SIPStatus.SessionProgress:
					if (message.IsResponseTo(SIPMessage.SIPCommand.Invite) && message.ContentType == "application/sdp" && OnEarlyMedia != null)
						OnEarlyMedia(call, SDPPacket.Parse(message.Body));
					break;

				case SIPStatus.Forbidden:
					if (message.IsResponseTo(SIPMessage.SIPCommand.Register))
					{
						// With a unique id, a rejected REGISTER first tries to remove older
						// bindings of this instance before reporting Forbidden.
						if (!string.IsNullOrEmpty(_UniqueId))
							UnregisterOlderSelfs();
						else
							UpdateStatus(Status.Forbidden);
					}
					break;

				case SIPStatus.Unauthorized:
				case SIPStatus.ProxyAuthenticationRequired:
					// A challenge to a request that already carried credentials means they were
					// rejected, so the call ends and the status becomes InvalidLogin.
					if (request.Authorization != null)
					{
						UpdateStatus(Status.InvalidLogin);
						notifyEnd = sendAck = true;
					}
					else if (message.WWWAuthenticate != null)
					{
						// The same request object is answered to the challenge, given a fresh Via
						// branch, and resent with its context so that the response to the retry is
						// handled like the first.
						request.Authorization = message.WWWAuthenticate.Authentificate(_UserName, _Password, request.Uri, SIPMessage.SIPCommandToString(request.Command));
						request.CallID = message.CallID;
						request.Via = new List<string>() { string.Format("SIP/2.0/TCP {0}:{1};branch={2}",
							_LocalEndPoint.Address, _LocalEndPoint.Port, _RequestBuilder.Generator.CreateBranch()) };
						request.ContentLength = 0;
						Send(request, context);
						notifyEnd = sendAck = false;
					}
					else
						notifyEnd = sendAck = true;
					break;

				case SIPStatus.Ok:
					if (message.IsResponseTo(SIPMessage.SIPCommand.Register))
					{
						notifyEnd = sendAck = false;
						if (context == null)
						{
							Log("invalid response to register without context", SIPEvents.LogLevels.Error);
							break;
						}
						switch (context.Type)
						{
							case MessageContext.Types.Register:
								UpdateStatus(Status.Registered);
								break;
							case MessageContext.Types.Unregister:
								_UnregisteredEvent.Set();
								UpdateStatus(Status.Disconnected);
								break;
							case MessageContext.Types.FetchBindings:
								switch (context.Callee)
								{
									case MessageContext.Callees.UnregisterOthers:
										_Sender.SendUnregisterOther(message.Contact);
										break;
									// A contact whose guid parameter equals this client's unique
									// id is an older binding of this instance and is removed; any
									// other contact leaves the status Forbidden.
									case MessageContext.Callees.UnregisterOlderSelfs:
										if (message.Contact == null) {
											Log("received an 200 OK response to unregistere older selfs WITHOUT a contact. I will try to register.", SIPEvents.LogLevels.Warn);
											_Sender.SendRegister(Expire);
											break;
										}
										var contactAddress = SIPAddress.ParseSingle(message.Contact);
										string guid;
										if (contactAddress.HostAppendixItems.TryGetValue("guid", out guid) && guid == _UniqueId)
											_Sender.SendUnregisterOther(message.Contact);
										else
											UpdateStatus(Status.Forbidden);
										break;
								}
								break;
							case MessageContext.Types.UnregisterOther:
								// Contacts still listed after the unregister mean not all were
								// removed; an empty list lets registration go ahead.
								if (!string.IsNullOrEmpty(message.Contact))
									Log("failed to unregister others - there are still remaining contacts: " + message.Contact, SIPEvents.LogLevels.Warn);
								else
									_Sender.SendRegister(Expire);
								break;
						}
					}
					if (message.IsResponseTo(SIPMessage.SIPCommand.Cancel))
					{
						notifyEnd = true;
						sendAck = false;
					}
					if (message.IsResponseTo(SIPMessage.SIPCommand.Bye))
					{
						notifyEnd = true;
						sendAck = false;
					}
					if (message.IsResponseTo(SIPMessage.SIPCommand.Invite))
					{
						// The To header of the 200 OK becomes the remote contact used for later
						// in-dialog requests.
						if (call != null)
						{
							call.RemoteContact = message.To;
							call.IsActive = true;
						}
						sendAck = true;
						if (message.ContentType == "application/sdp" && OnAccept != null)
							OnAccept(call as SIPCallOutgoing, SDPPacket.Parse(message.Body));
					}
					break;
			}
			if (sendAck)
				_Sender.SendAck(message, request);
			// Ending removes the call from the history before OnEnd is raised, and OnEnd may
			// receive a null call.
			if (notifyEnd)
			{
				if (call != null)
				{
					call.IsActive = false;
					_CallHistory.RemoveCall(call);
				}
				if (OnEnd != null)
					OnEnd(call, message.Status, SIPEvents.EndReason.Unknwon);
			}
		}

		private void Send(SIPMessage message, MessageContext context = null)
		{
			var cmd = message.Command;
			// Messages that already carry a CSeq, such as responses and resent requests, keep it;
			// new requests get the next number from the counter.
			if (cmd != SIPMessage.SIPCommand.Unknown && message.CSeq == null)
			{
				// The counter starts at 1 and steps by 128, so the first request gets 129, the
				// next 257, and so on; Interlocked keeps numbers distinct across threads.
				var seq = System.Threading.Interlocked.Add(ref _CSeq, 128);
				message.CSeq = seq + " " + SIPMessage.SIPCommandToString(cmd);
			}
			// Recorded before queuing so that a fast response can already find its request in the
			// history.
			_MessageHistory.EnqueueSentMessage(message, context);
			lock (_MessagesToSend)
				_MessagesToSend.Enqueue(message);
			_SenderEvent.Set();
		}

		public SIPCallOutgoing Invite(string name, SDPPacket sdp)
		{
			var message = _RequestBuilder.BuildRequest(SIPMessage.SIPCommand.Invite, _RequestBuilder.Generator.CreateCallID(), name + "@" + _ServerName);
			message.To = "<sip:" + name + "@" + _ServerName + ">";
			message.SetSDPBody(sdp);
			message.Allow = "INVITE, ACK, CANCEL, OPTIONS, BYE, MESSAGE, INFO";
			message.Subject = "call";
			var call = new SIPCallOutgoing(message, Send, _RequestBuilder);
			// The call is stored before sending so that responses to the INVITE find it.
			_CallHistory.AddCall(call);
			Send(message);
			return call;
		}

		private void Log(string message, SIPEvents.LogLevels level)
		{
			// Passes a message on only when its level is at or below LogLevel in the enum's order
			// and a handler is attached.
			if (level <= LogLevel && OnLog != null)
				OnLog(message, level);
		}
	}
}
