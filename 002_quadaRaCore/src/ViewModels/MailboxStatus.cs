namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// Playback state of a call's mailbox recording.
    /// </summary>
    public enum MailboxStatus
    {
        Idle,
        Loading,
        Playing,
        Paused,
        Finished,
        Error,
        NoMedia
    }
}
