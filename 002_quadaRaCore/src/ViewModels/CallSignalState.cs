using System;

namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// State of the audio and video signal of a call or a watch-door view.
    /// </summary>
    [Flags]
    public enum CallSignalState
    {
        Initializing = 0,
        Ok = 1,
        NoVideo = 2,
        NoSignal = 4
    }
}
