// Stand-in for the Octane video player's event arguments.
using System;
using Octane.Xamarin.Forms.VideoPlayer.Constants;

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    public class VideoPlayerEventArgs : EventArgs
    {
        public VideoPlayerEventArgs(TimeSpan currentTime)
        {
            CurrentTime = currentTime;
        }

        public TimeSpan CurrentTime { get; }
    }

    public class VideoPlayerStateChangedEventArgs : EventArgs
    {
        public VideoPlayerStateChangedEventArgs(PlayerState currentState)
        {
            CurrentState = currentState;
        }

        public PlayerState CurrentState { get; }
    }

    public class VideoPlayerErrorEventArgs : EventArgs
    {
    }
}
