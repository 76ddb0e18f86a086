/*
 * Tracks sent SIP requests until they are removed, so responses can be matched back to their
 * request and unanswered requests can be resent. Requests are added on send, marked acked when a
 * response with the same CSeq and Call-ID arrives, and picked for resend by age. A single list,
 * locked on itself, holds them all.
 */
using System;
using System.Collections.Generic;

namespace LanteVio.Protocols.SIP
{
    internal class MessageHistory
    {
        private readonly List<MessageInfo> _SentMessages = new List<MessageInfo>();

        /// <summary>
        /// Matching compares the CSeq and Call-ID strings. The first match in send order is marked
        /// acked and returned with its context; with no match, both are null. Acked entries stay in
        /// the list until RemoveRequest.
        /// </summary>
        public SIPMessage GetRequestForResponse(SIPMessage message, out MessageContext context)
        {
            lock (_SentMessages)
            {
                foreach (var pair in _SentMessages)
                {
                    if (pair.Message.CSeq == message.CSeq && pair.Message.CallID == message.CallID)
                    {
                        pair.Acked = true;
                        context = pair.Context;
                        return pair.Message;
                    }
                }
            }
            context = null;
            return null;
        }

        public void EnqueueSentMessage(SIPMessage message, MessageContext context = null)
        {
            // Responses and ACKs receive no response of their own, so they are never stored.
            if (message.Command == SIPMessage.SIPCommand.Response
                || message.Command == SIPMessage.SIPCommand.Ack)
                return;

            lock (_SentMessages)
            {
                _SentMessages.Add(new MessageInfo
                {
                    SentTime = DateTime.Now,
                    Message = message,
                    Context = context
                });
            }
        }
        public void RemoveRequest(SIPMessage message)
        {
            lock (_SentMessages)
            {
                _SentMessages.RemoveAll(pair => pair.Message == message);
            }
        }

        /// <summary>
        /// Returns unacked requests sent more than timeout milliseconds ago and restamps them with
        /// the current time, so each one waits a full timeout before its next resend. Example: with
        /// timeout 500, a request sent at 0 ms is returned and restamped at 600 ms, but not at 900
        /// ms, since 900 minus 600 is under 500.
        /// </summary>
        public List<SIPMessage> GetForResend(int timeout)
        {
            lock (_SentMessages)
            {
                DateTime now = DateTime.Now;
                DateTime test = now.AddMilliseconds(-timeout);

                var result = new List<SIPMessage>();
                foreach (var pair in _SentMessages)
                {
                    if (!pair.Acked && pair.SentTime < test)
                    {
                        result.Add(pair.Message);
                        pair.SentTime = now;
                    }
                }

                return result;
            }
        }

        public int OpenMessages
        {
            get
            {
                lock (_SentMessages)
                    return _SentMessages.Count;
            }
        }
        public void Clear()
        {
            lock (_SentMessages)
                _SentMessages.Clear();
        }
        private class MessageInfo
        {
            public MessageContext Context
            {
                get;
                set;
            }

            public SIPMessage Message
            {
                get;
                set;
            }
            public DateTime SentTime
            {
                get;
                set;
            }
            public bool Acked
            {
                get;
                set;
            }
        }
    }
}
