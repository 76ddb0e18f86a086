/*
 * Adds answer, decline and progress operations to a wrapped incoming library call and reports the
 * outcome through two observables. Accept and Declined complete their observable in a finally
 * block, so subscribers are notified even when the library call throws. EndCall checks whether the
 * call was active beforehand and, if it was not, also completes the decline observable.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using LanteVio.Protocols.SDP;
using LanteVio.Protocols.SIP;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Models.Sip
{
    public class SipIncomingCall : SipCall, ISipIncomingCall
    {
        private readonly SIPCallIncomming _sipIncomingCall;

        private readonly TaskObservable _onDecline = new TaskObservable();

        private readonly TaskObservable _onAccept = new TaskObservable();

        public SipIncomingCall(SIPCallIncomming sipCall, SDPPacket sdp) : base(sipCall, sdp)
        {
            _sipIncomingCall = sipCall;
        }

        public bool IsActive => _sipIncomingCall.IsActive;

        /// <summary>
        /// A result of -1 from the port lookup means no audio. This reads _sdp without a null
        /// check, so it needs a non-null sdp from the constructor.
        /// </summary>
        public bool HasAudio => _sdp.FindULawAudioPort() != -1;

        public IObservable<Unit> OnDecline => _onDecline;

		public IObservable<Unit> OnAccept => _onAccept;

        public void Accept(SDPPacket sdp)
        {
            try
            {
                _sipIncomingCall.Accept(sdp);
            }
            finally
            {
                _onAccept.Complete();
            }
        }

        public void SendSessionProgress(SDPPacket sdp)
        {
            _sipIncomingCall.SendSessionProgress(sdp);
        }

        public void Declined()
        {
            try
            {
                _sipIncomingCall.Declined();
            }
            finally
            {
                _onDecline.Complete();
            }
        }

        public void EndCall()
        {
            // Captured before EndCall runs, so the check reflects the call's state before it is
            // ended.
            var declines = !_sipIncomingCall.IsActive;
            _sipIncomingCall.EndCall();
            // Ending a call that was never answered declines it.
            if (declines)
                _onDecline.Complete();
        }
    }
}
