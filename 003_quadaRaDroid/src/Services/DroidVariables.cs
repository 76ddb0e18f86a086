using quadaRa.Core;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// AudioOutputService hands the two multipliers to the LoudnessEnhancer as its target gain in
    /// millibels, so on Android 0 leaves the volume unchanged and 1000 raises it by 10 dB.
    /// </summary>
    public class DroidVariables : CoreVariables
    {
        public override float HandsFreeVolumeMultiplier => 1000;

        public override float PhoneSpeakerVolumeMultiplier => 0;
    }
}
