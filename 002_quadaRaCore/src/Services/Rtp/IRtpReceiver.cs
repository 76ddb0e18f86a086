/*
 * Declares receiving RTP packets as a continuous observable, as one synchronous read, or as one
 * awaited read.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Services.Rtp
{
    public interface IRtpReceiver
    {
        IObservable<RTPPacket> StartReceive();
        RTPPacket Receive();
        Task<RTPPacket> ReceiveAsync();
    }
}
