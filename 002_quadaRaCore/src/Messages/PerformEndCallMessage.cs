/*
 * Messenger message carrying only the sender that published it.
 */
using MvvmCross.Plugin.Messenger;

namespace quadaRa.Core.Messages
{
    public class PerformEndCallMessage : MvxMessage
    {
        public PerformEndCallMessage(object sender) : base(sender)
        {
        }
    }
}
