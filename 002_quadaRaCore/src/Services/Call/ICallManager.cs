/*
 * Declares the call lifecycle. Initialize returns a disposable for its setup; calls are then
 * answered, accepted, ignored, canceled or ended, and CallEnded and CallCanceled report when a
 * call finishes.
 */
using System;
using System.Reactive;

namespace quadaRa.Core.Services.Call
{
    public interface ICallManager
    {
        IObservable<Unit> CallEnded { get; }
        IObservable<string> CallCanceled { get; }

        IDisposable Initialize();
        void PerformAnswerCall(ICall call);
        void PerformEndCall();
        void HandleAcceptCall();
        void HandleIgnoreCall();
        void HandleCancelCall(bool userCanceledCall);
        void NewCallkitCall(string callId);
    }
}
