/*
 * Sender-only messenger message; its type alone is the signal.
 */
using MvvmCross.Plugin.Messenger;

namespace quadaRa.Core.Messages
{
    public class QuitAppMessage : MvxMessage
    {
        public QuitAppMessage(object sender) : base(sender)
        {
        }
    }
}
