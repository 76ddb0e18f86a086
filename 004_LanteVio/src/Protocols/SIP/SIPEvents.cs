/*
 * Groups the end reasons, log levels and callback delegate types that the SIP call code uses to
 * report calls, media, DTMF, messages and log output.
 */
using LanteVio.Protocols.SDP;

namespace LanteVio.Protocols.SIP
{
	public class SIPEvents
	{
		public enum EndReason
		{
			/// <summary>
			/// Normal and NoReason share this value, so they compare equal to it and cannot be told
			/// apart at run time.
			/// </summary>
			Unknwon,
			CallCompletedElsewhere,
			Normal = Unknwon,
			NoReason = Unknwon,
		}

		public delegate void LogDelegate(string message, LogLevels level);

		public enum LogLevels
		{
			/// <summary>
			/// Levels rise in verbosity from None to Debug. The upper-case names are aliases with
			/// the same values.
			/// </summary>
			None,
			Error,
			Warn,
			Info,
			Debug,
			ERROR = Error,
			WARN = Warn,
			INFO = Info,
			ALL = Debug,
		}

		public delegate void SipAcceptDelegate(SIPCallOutgoing call, SDPPacket sdp);

		public delegate void SipDtmfDelegate(SIPCall call, string key, int duration);

		public delegate void SipEarlyMediaDelegate(SIPCall call, SDPPacket sdp);

		public delegate void SipEndDelegate(SIPCall call, SIPStatus status, EndReason endReason);

		public delegate void SipEventDelegate(SIPCall call);

		public delegate void SipInfoDelegate(SIPCall call, string contentType, string body);

		public delegate SDPPacket SipInviteDelegate(SIPCallIncomming call, SDPPacket sdp);

		public delegate void SipMessageDelegate(SIPCall call, string text);

		public delegate SDPPacket SipReInviteDelegate(SIPCallIncomming call, SDPPacket sdp);
	}
}
