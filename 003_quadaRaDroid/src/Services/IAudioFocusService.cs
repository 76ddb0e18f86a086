namespace quadaRa.Droid.Services
{
    /// <summary>
    /// Tells the audio focus service what audio is playing, so it can choose a focus request.
    /// </summary>
    public enum AudioType
    {
        /// Ringing is playing
        Ring,
        /// Call in progress
        Call
    }

    public interface IAudioFocusService
    {
        void RequestAudioFocus(AudioType audioType);
        /// <summary>
        /// Takes no type, so only one focus can be held at a time.
        /// </summary>
        void ReleaseAudioFocus();
    }
}
