/*
 * Immutable connection settings for a SIP client: credentials, domain, port, transport and
 * timeouts, all fixed by the constructor. Equality compares every field, and the hash XORs the
 * same eight field hashes, so equal configs hash alike.
 */
using System;
using LanteVio.Protocols.SIP;

namespace quadaRa.Core.Models.Sip
{
	public class SipClientConfig
	{
		public string Username { get; }
		
		public string Password { get; }
		
		public string Domain { get; }
		
		public int Port { get; }
		
		public bool UsePermanentTcpConnection { get; }
		
		public int SocketTimeout { get; }
		
		public int Timeout { get; }

		public ProtocolType ProtocolType { get; }

		/// <summary>
		/// Only the first four arguments are required; the rest default to a permanent TCP
		/// connection, a socket timeout of -1, a timeout of 8000 and TCP as the protocol.
		/// </summary>
		public SipClientConfig(string username, string password, string domain, int port, bool usePermanentTcpConnection = true, int socketTimeout = -1, int timeout = 8000, ProtocolType protocolType = ProtocolType.Tcp)
		{
			Timeout = timeout;
			SocketTimeout = socketTimeout;
			UsePermanentTcpConnection = usePermanentTcpConnection;
			Port = port;
			Domain = domain;
			Password = password;
			Username = username;
			ProtocolType = protocolType;
		}

	    public override bool Equals(object obj)
	    {
		    // Username, Password and Domain must be non-null on this instance, because Equals is
		    // called on them directly; the other instance's values may be null and then just
		    // compare unequal.
		    return obj != null && obj is SipClientConfig o && Username.Equals(o.Username) && Password.Equals(o.Password) && Domain.Equals(o.Domain) && Port.Equals(o.Port) &&
		           UsePermanentTcpConnection.Equals(o.UsePermanentTcpConnection) && SocketTimeout.Equals(o.SocketTimeout) && Timeout.Equals(o.Timeout) &&
		           ProtocolType.Equals(o.ProtocolType);
	    }

	    public override int GetHashCode()
	    {
		    // Uses the same fields as Equals, so the same non-null precondition on the three
		    // strings holds here too.
		    return Username.GetHashCode() ^
		           Password.GetHashCode() ^
		           Domain.GetHashCode() ^
		           Port.GetHashCode() ^
		           UsePermanentTcpConnection.GetHashCode() ^
		           SocketTimeout.GetHashCode() ^
		           Timeout.GetHashCode() ^
		           ProtocolType.GetHashCode();
	    }
	}
}
