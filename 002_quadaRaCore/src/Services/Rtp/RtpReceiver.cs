/*
 * Adapts the library's callback-based RTP receive loop into an observable and forwards single
 * blocking and async receives.
 */
using System;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Services.Rtp
{
    public class RtpReceiver : IRtpReceiver
    {
        private readonly LanteVio.Protocols.RTP.RtpReceiver _rtpReceiver;

        public RtpReceiver(UdpClient client, RTPPacket.PayloadType payloadType)
        {
            _rtpReceiver = new LanteVio.Protocols.RTP.RtpReceiver(client, payloadType);
        }

        public IObservable<RTPPacket> StartReceive()
        {
            // Cold observable: each subscription starts its own receive loop on the thread pool
            // and pushes every packet to the observer.
            return Observable.Create<RTPPacket>(o =>
            {
                var token = new CancellationDisposable();
                try
                {
                    Task.Run(() => _rtpReceiver.StartReceive(packet => o.OnNext(packet)), token.Token)
                        .ContinueWith(t =>
                        {

                            // A faulted loop reports its AggregateException through OnError. A
                            // loop that returns or is cancelled completes the stream.
                            if (t.IsFaulted)
                                o.OnError(t.Exception);
                            else if (t.IsCompleted || t.IsCanceled)
                                o.OnCompleted();
                        });
                }
                catch (Exception ex)
                {
                    o.OnError(ex);
                }

                // Disposing the subscription cancels the token passed to Task.Run.
                return token;
            });
        }

        public RTPPacket Receive()
        {
            return _rtpReceiver.Receive();
        }

        public async Task<RTPPacket> ReceiveAsync()
        {
            return await _rtpReceiver.ReceiveAsync();
        }
    }
}
