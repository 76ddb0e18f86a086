/*
 * Declares an RTP receiver that is started through an observable and read by Dequeue, which hands
 * over data through an out parameter.
 */
using System;
using System.Reactive;

namespace quadaRa.Core.Services.Rtp
{
    public interface IBufferedRtpReceiver
    {
        IObservable<Unit> Start();
        bool Dequeue(out byte[] data);
    }
}
