namespace quadaRa.Core.ViewModels.Config
{
    /// <summary>
    /// The volume that a slider of the sound settings changes.
    /// </summary>
    public enum VolumeType
    {
        TalkVolume,
        BellVolume
    }
}
