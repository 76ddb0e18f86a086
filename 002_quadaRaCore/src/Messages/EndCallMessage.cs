/*
 * Messenger message with no data beyond its sender.
 */
using MvvmCross.Plugin.Messenger;

namespace quadaRa.Core.Messages
{
    public class EndCallMessage : MvxMessage
    {
        public EndCallMessage(object sender) : base(sender)
        {
        }
    }
}
