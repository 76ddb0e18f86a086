/*
 * Tracks the arrival of one RTP stream to report loss, duplicates and jitter. PacketReceived
 * filters packets by payload type and SSRC, each fixed to the first packet's value when not given,
 * and stores each new sequence number with its arrival time in a list sorted by sequence number.
 * GetLost and CalculateJitter walk that list in sequence order and can skip entries that arrived
 * before a given time. PacketReceived and GetLost lock the list, while CalculateJitter locks it
 * only long enough to copy it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanteVio.Protocols.RTP
{
    public class RtpStatistic
    {
        private readonly SortedList<ushort, DateTime> _Received = new SortedList<ushort, DateTime>();
        /// <summary>
        /// These are the wrap detection thresholds: 49151 is three quarters of the sequence range,
        /// and _PostOverflow is 16383, one quarter.
        /// </summary>
        private ushort _PreOverflow = 49151;
        private ushort _PostOverflow = ushort.MaxValue / 4;

        private uint? _ExpectedSSRC;
        private RTPPacket.PayloadType? _ExpectedPayload;

        private int _PacketsWithInvalidSSRC;
        private int _PacketsWithInvalidPayload;
        private int _PacketsDoubleReceived;

        private bool _Overflowed;

        public int PacketsReceived { get => _Received.Count; }
        public int PacketsWithInvalidSSRC { get => _PacketsWithInvalidSSRC; }
        public int PacketsWithInvalidPayload { get => _PacketsWithInvalidPayload; }
        public int PacketsDoubleReceived { get => _PacketsDoubleReceived; }


        public RtpStatistic(RTPPacket.PayloadType? expectedPayload, uint? expectedSSRC = null)
        {
            _ExpectedPayload = expectedPayload;
            _ExpectedSSRC = expectedSSRC;
        }

        /// <summary>
        /// A packet rejected for its payload type or SSRC is counted but not stored, and a packet
        /// with the wrong payload type is not also checked for SSRC.
        /// </summary>
        public void PacketReceived(RTPPacket packet, DateTime? timeStamp = null)
        {
            timeStamp = timeStamp ?? DateTime.Now;

            lock (_Received)
            {
                if(_ExpectedPayload != null)
                {
                    if(packet.Payload != _ExpectedPayload.Value)
                    {
                        ++_PacketsWithInvalidPayload;
                        return;
                    }
                }
                else
                {
                    _ExpectedPayload = packet.Payload;
                }

                if(_ExpectedSSRC!=null)
                {
                    if(packet.SynchronizingSource != _ExpectedSSRC.Value)
                    {
                        ++_PacketsWithInvalidSSRC;
                        return;
                    }
                }
                else
                {
                    _ExpectedSSRC = packet.SynchronizingSource;
                }

                // A number above 49151 sets the wrap flag, and the first number below 16383 after
                // that clears the history, so GetLost does not read 5 after 65530 as a huge gap;
                // packets from before the wrap then drop out of PacketsReceived.
                if(packet.SequenceNumber > _PreOverflow)
                {
                    _Overflowed = true;
                }
                else if (packet.SequenceNumber < _PostOverflow && _Overflowed)
                {
                    _Received.Clear();
                    _Overflowed = false;
                }

                // A repeated sequence number is counted and ignored, and the first arrival time is
                // kept.
                if(_Received.ContainsKey(packet.SequenceNumber))
                {
                    ++_PacketsDoubleReceived;
                    return;
                }

                _Received.Add(packet.SequenceNumber, timeStamp.Value);
            }
        }

        /// <summary>
        /// Sums the holes between neighbouring stored sequence numbers, so keys 1, 2 and 5 give 2
        /// lost (3 and 4). Losses before the first or after the last stored number are not seen,
        /// and with since, the first entry that arrived at or after that time starts the count.
        /// </summary>
        public int GetLost(DateTime? since = null)
        {
            int lost = 0;
            lock(_Received)
            {
                ushort? lastKey = null;
                foreach(var r in _Received)
                {
                    if(since != null && r.Value < since)
                    {
                        continue;
                    }

                    if (lastKey != null)
                    {
                        if(lastKey.Value + 1 != r.Key)
                        {
                            lost += (r.Key - (lastKey.Value + 1));
                        }
                    }

                    lastKey = r.Key;
                }
            }

            return lost;
        }

        /// <summary>
        /// expectedDelay is the intended spacing in milliseconds per sequence step; the method
        /// returns null when fewer than two entries exist or fewer than two remain after the since
        /// filter.
        /// </summary>
        public Jitter CalculateJitter(int expectedDelay, DateTime? since = null)
        {
            var jitter = new Jitter();
            jitter.Max = int.MinValue;
            jitter.Min = int.MaxValue;

            SortedList<ushort, DateTime> a;

            lock (_Received)
            {
                // The walk runs on a copy, so the lock is not held while it runs.
                a = new SortedList<ushort, DateTime>(_Received);
            }

            if(a.Count < 2)
            {
                return null;
            }

            uint? last = null;
            DateTime lastTime = DateTime.MinValue;
            long totalJitter = 0;
            long totalJitter2 = 0;

            int counter = 0;

            foreach (var r in a)
            {
                if (since != null && r.Value < since)
                {
                    continue;
                }

                if (last != null)
                {
                    // For each neighbouring pair, the result is the measured gap minus the
                    // expected gap: keys 10 and 12 with expectedDelay 20 expect 40 ms, so arriving
                    // 45 ms apart gives +5 and arriving 30 ms apart gives -10.
                    long expectedTime = ((((int)r.Key) - (int)last) * expectedDelay);
                    int meas = (int)((long)(r.Value - lastTime).TotalMilliseconds - expectedTime);
                    
                    jitter.Max = Math.Max(jitter.Max, meas);
                    jitter.Min = Math.Min(jitter.Min, meas);
                    totalJitter += meas;
                    totalJitter2 += Math.Abs(meas);
                    ++counter;
                }

                last = r.Key;
                lastTime = r.Value;
            }

            if (counter == 0)
            {
                return null;
            }

            // Avg is the signed mean, in which early and late arrivals can cancel out, and AbsAvg
            // is the mean size of the deviations; because counter is above zero here, Max and Min
            // have been replaced from their starting extremes.
            jitter.Avg = (int)(totalJitter / (long)counter);
            jitter.AbsAvg = (int)(totalJitter2 / (long)counter);

            return jitter;
        }

        /// <summary>
        /// Holds the jitter figures from CalculateJitter, in milliseconds.
        /// </summary>
        public class Jitter
        {
            public int Max { get; set; }
            public int Min { get; set; }
            public int Avg { get; set; }
            public int AbsAvg { get; set; }

            public override string ToString()
            {
                return string.Format($"[Jitter (ms): Max={this.Max}, Min={this.Min}, Avg={this.Avg}, AbsAvg={this.AbsAvg}]");
            }
        }
    }
}
