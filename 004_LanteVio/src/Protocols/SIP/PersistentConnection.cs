/*
 * Keeps one TCP connection to a fixed host and port alive on a background thread that the
 * constructor starts. While enabled, the thread connects, retries after ReconnectDelay on failure,
 * raises OnConnected, then checks the socket about once a second and raises OnDisconnected and
 * closes it when the connection is lost. Other code can mark a client as dead with
 * InformDisconnected, and Dispose makes the thread exit.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace LanteVio.Protocols.SIP
{
	public class PersistentConnection : IDisposable
	{
		public delegate void OnChangedDelegate(TcpClient client);

		/// <summary>
		/// Milliseconds to wait after a failed connect attempt before trying again.
		/// </summary>
		public int ReconnectDelay { get; set; } = 1000;
		public event OnChangedDelegate OnConnected, OnDisconnected;
		public bool Enabled
		{
			set
			{
				// Setting false closes the gate and the current socket, so the monitor loop sees
				// the loss, raises OnDisconnected and then blocks until the gate is opened again.
				if (value)
					_WakeConnect.Set();
				else
				{
					_WakeConnect.Reset();
					lock (_Lock)
						if (_Client != null)
						{
							try { _Client.Close(); _Client = null; } catch { }
						}
				}
			}
		}
		private readonly object _Lock = new object();
		private readonly string _Hostname;
		private readonly int _Port;
		private readonly System.Threading.Thread _Thread;
		private readonly SIPClient.LogDelegate _Log;
		private System.Net.Sockets.TcpClient _Client;
		private bool _ShouldStop;
		private System.Net.Sockets.TcpClient _DisconnectedClient;
		/// <summary>
		/// Manual-reset, so once enabled it stays open and every reconnect after a loss goes ahead
		/// without another wake-up.
		/// </summary>
		private readonly System.Threading.ManualResetEvent _WakeConnect = new System.Threading.ManualResetEvent(false);

		public PersistentConnection(string hostname, int port, SIPClient.LogDelegate log = null)
		{
			_Hostname = hostname;
			_Port = port;
			_Log = log;
			_Thread = new System.Threading.Thread(ConnectThread);
			_Thread.Start();
		}

		public void InformDisconnected(TcpClient client)
		{
			// Read by the monitor loop on its next check, at most about a second later, which then
			// treats this client as lost.
			_DisconnectedClient = client;
		}
		private bool IsConnected(TcpClient client)
		{
			// Poll with SelectRead is true when data is waiting or the peer has closed; readable
			// with nothing available means closed, so only ten such results in a row count as
			// lost.
			if (_DisconnectedClient == client || !client.Connected)
				return false;
			for (int i = 0; i < 10; i++)
			{
				if (!client.Client.Poll(10, System.Net.Sockets.SelectMode.SelectRead) || client.Available != 0)
					return true;
			}
			return false;
		}
		private void ConnectThread()
		{
			while (!_ShouldStop)
			{
				try
				{
					_WakeConnect.WaitOne();
					if (_ShouldStop)
						break;
					var client = new TcpClient();
					try
					{
						client.Connect(_Hostname, _Port);
					}
					catch
					{
						System.Threading.Thread.Sleep(ReconnectDelay);
						continue;
					}
					if (_Log != null)
						_Log("ConnectThread: connected", SIPEvents.LogLevels.Info);
					lock (_Lock)
						_Client = client;
					if (OnConnected != null)
						OnConnected(client);
					while (true)
					{
						try
						{
							if (!IsConnected(client))
							{
								if (OnDisconnected != null)
									OnDisconnected(client);
								try { client.Close(); }
								catch { }
								break;
							}
							System.Threading.Thread.Sleep(1000);
						}
						catch
						{
							if (OnDisconnected != null)
								OnDisconnected(client);
							break;
						}
					}
					if (_Log != null) _Log("ConnectThread: disconnected", SIPEvents.LogLevels.Info);
				}
				catch (Exception ex)
				{
					if (_Log != null) _Log(string.Format("ConnectThread: {0}", ex), SIPEvents.LogLevels.Error);
					// Any exception outside the connect attempt ends the thread, and no further
					// reconnects happen.
					break;
				}
			}
		}
		public void Dispose()
		{
			// Setting the flag before waking the thread makes it leave right after WaitOne instead
			// of connecting again.
			_ShouldStop = true;
			lock (_Lock)
				if (_Client != null)
				{
					try { _Client.Close(); } catch { return; }
				}
			_WakeConnect.Set();
		}
	}
}
