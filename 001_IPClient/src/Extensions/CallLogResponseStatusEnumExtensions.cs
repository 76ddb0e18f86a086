/*
 * Maps a call-log response status onto the app's escaped-call state: only VIEWED becomes Viewed,
 * while OK and every other status count as Unseen.
 */
using IPClient.Interfaces;
using IPClient.Model;

namespace IPClient.Extensions
{
    public static class CallLogResponseStatusEnumExtensions
    {
        public static EscapedCallState ToEscapedCallState(this CallLogResponseInner.StatusEnum value)
        {
            switch (value)
            {
                case CallLogResponseInner.StatusEnum.OK:
                    return EscapedCallState.Unseen;
                case CallLogResponseInner.StatusEnum.VIEWED:
                    return EscapedCallState.Viewed;
                // Unlisted statuses fall back to Unseen, so a call is never hidden as viewed
                // unless the server says so.
                default:
                    return EscapedCallState.Unseen;

            }
        }
    }
}
