/*
 * Messenger message with the sender and a read-only ApplicationState fixed at construction.
 */
using MvvmCross.Plugin.Messenger;
using quadaRa.Core.Common;

namespace quadaRa.Core.Messages
{
    public class AppStateChangeMessage : MvxMessage
    {
        public ApplicationState NewAppState { get; }

        public AppStateChangeMessage(object sender, ApplicationState newState) : base(sender)
        {
            NewAppState = newState;
        }
    }
}
