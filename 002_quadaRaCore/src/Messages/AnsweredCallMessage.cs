/*
 * Carries nothing but its sender; subscribers react to the message type.
 */
using MvvmCross.Plugin.Messenger;

namespace quadaRa.Core.Messages
{
    public class AnsweredCallMessage : MvxMessage
    {
        public AnsweredCallMessage(object sender) : base(sender)
        {
        }
    }
}
