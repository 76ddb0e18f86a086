/*
 * Sends payloads as RTP version 2 packets to one fixed endpoint, keeping the sequence number and
 * timestamp that each Send stamps on a packet and then advances. Skip advances both counters
 * without sending, so the receiver sees a gap.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace LanteVio.Protocols.RTP
{
    public class RtpSender
    {
        private ushort _SequenceNumber;
        private uint _TimeStamp;

        private readonly UdpClient _Client;
        private readonly IPEndPoint _EndPoint;
        private readonly RTPPacket.PayloadType _PayloadType;
        private readonly uint _SynchronizingSource;

        /// <summary>
        /// One Random serves all senders, so it is locked because Random is not thread-safe; Next
        /// returns a non-negative int, so generated SSRCs never have the top bit set.
        /// </summary>
        private static Random _Random = new Random();
        private static uint GetNewSyncSource()
        {
            lock(_Random)
            {
                return (uint)_Random.Next();
            }
        }

        public RtpSender(UdpClient client, IPEndPoint endPoint, RTPPacket.PayloadType payloadType, uint? synchronizingSource = null)
        {
            _Client = client;
            _EndPoint = endPoint;

            _PayloadType = payloadType;

            if(synchronizingSource != null)
            {
                _SynchronizingSource = synchronizingSource.Value;
                return;
            }

            _SynchronizingSource = GetNewSyncSource();
        }

        public void Send(byte[] data)
        {
            RTPPacket packet = new RTPPacket();
            packet.Version = 2;
            // The counters are read before they advance, so the first packet carries sequence 0
            // and timestamp 0.
            packet.SequenceNumber = _SequenceNumber;
            packet.TimeStamp = _TimeStamp;
            packet.Data = data;
            packet.Marker = false;
            packet.Payload = _PayloadType;
            packet.SynchronizingSource = _SynchronizingSource;

            // The sequence number wraps from 65535 to 0, and the timestamp grows by the payload's
            // byte count; for example, two 160-byte sends get timestamps 0 and 160.
            ++_SequenceNumber;
            _TimeStamp += (uint)data.Length;

            byte[] d = packet.ToByte();
            _Client.Send(d, d.Length, _EndPoint);
        }

        /// <summary>
        /// Advances both counters as if packetCount packets totalling totalSize bytes had been
        /// sent: after one 160-byte send, Skip(2, 320) makes the next packet sequence 3 with
        /// timestamp 480.
        /// </summary>
        public void Skip(ushort packetCount, uint totalSize)
        {
            _SequenceNumber += packetCount;
            _TimeStamp += totalSize;
        }
    }
}
