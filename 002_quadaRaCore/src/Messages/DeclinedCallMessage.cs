/*
 * Payload-free messenger message; subscribers act on its type and sender.
 */
using MvvmCross.Plugin.Messenger;

namespace quadaRa.Core.Messages
{
    public class DeclinedCallMessage : MvxMessage
    {
        public DeclinedCallMessage(object sender) : base(sender)
        {
        }
    }
}
