/*
 * Wraps a library call object and an optional session description, exposing the call ID, the
 * remote contact's parsed name and the description text; equality and hashing are keyed on the
 * call ID.
 */
using System;
using System.Reactive.Subjects;
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;

namespace quadaRa.Core.Models.Sip
{
    public class SipCall : ISipCall
    {
        private readonly SIPCall _sipCall;

		protected readonly SDPPacket _sdp;

        public SipCall(SIPCall call, SDPPacket sdp = null)
        {
            _sipCall = call;
	        _sdp = sdp;
        }

        public string CallID => _sipCall.CallID;

		public string RemoteContactName => SIPContact.Parse(_sipCall.RemoteContact)?.Name;
		public string Sdp => _sdp?.ToString();

	    public override bool Equals(object obj)
	    {
		    // Precedence groups this as (is ISipCall with a matching ID) or reference equality, so
		    // the same instance stays equal to itself even with a null CallID.
		    return obj != null && obj is ISipCall o && o.CallID == CallID || base.Equals(obj);
	    }

	    public override int GetHashCode()
	    {
		    return !string.IsNullOrWhiteSpace(CallID) ? CallID.GetHashCode() : base.GetHashCode();
	    }

	}
}
