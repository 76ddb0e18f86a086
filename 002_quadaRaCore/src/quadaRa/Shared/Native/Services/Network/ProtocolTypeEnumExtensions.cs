/*
 * Maps the SIP model's protocol enum to the socket ProtocolType, keeping TCP as TCP and turning
 * every other value, including unknown ones, into UDP.
 */
using System.Net.Sockets;
using NetProtocolType = System.Net.Sockets.ProtocolType;

namespace quadaRa.Shared.Native.Services.Network
{
	public static class ProtocolTypeEnumExtensions
	{
		public static NetProtocolType ToNetProtocolType(this Core.Models.Sip.ProtocolType value)
		{
			switch (value)
			{
				case Core.Models.Sip.ProtocolType.Tcp:
					return NetProtocolType.Tcp;
				case Core.Models.Sip.ProtocolType.Udp:
					return NetProtocolType.Udp;
				default:			
					return NetProtocolType.Udp;
			}
		}
	}
}
