/*
 * Keeps the calls currently known, keyed by Call-ID, so a message can be looked up to its call.
 * Every access locks the dictionary, so one instance can be used from several threads.
 */
using System.Collections.Generic;

namespace LanteVio.Protocols.SIP
{
    internal class CallHistory
    {
        private readonly Dictionary<string, SIPCall> _Calls = new Dictionary<string, SIPCall>();

        public SIPCall GetCall(SIPMessage message)
        {
            return GetCall(message.CallID);
        }
        /// <summary>
        /// A null Call-ID returns null instead of reaching the dictionary, which would throw on a
        /// null key.
        /// </summary>
        public SIPCall GetCall(string callId)
        {
            if (callId == null)
                return null;

            lock (_Calls)
            {
                SIPCall result;
                if (_Calls.TryGetValue(callId, out result))
                    return result;
            }

            return null;
        }
        /// <summary>
        /// A call whose Call-ID is already stored replaces the earlier entry.
        /// </summary>
        public void AddCall(SIPCall call)
        {
            lock (_Calls)
                _Calls[call.CallID] = call;
        }
        public void RemoveCall(SIPCall call)
        {
            lock (_Calls)
                _Calls.Remove(call.CallID);
        }

        public int OpenCalls
        {
            get
            {
                lock (_Calls)
                    return _Calls.Count;
            }
        }
    }
}
