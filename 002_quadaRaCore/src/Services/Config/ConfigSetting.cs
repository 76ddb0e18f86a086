/*
 * Lists the configurable settings; RequiredFeatures on a member names the account features, and
 * optionally platforms, that the member needs before it counts as available.
 */
using IPClient.Interfaces;

namespace quadaRa.Core.Services.Config
{
    public enum ConfigSetting
    {
        DemoMode,
        ConnectedDevices,
        SendCrashReports,
        [RequiredFeatures(Feature.DoorCall)]
        DoorCallCount,
        [RequiredFeatures(Feature.DoorCall)]
        VideoScaling,
        [RequiredFeatures(Feature.DoorCall)]
        Ringtone,
        [RequiredFeatures(Feature.DoorCall)]
        FloorBellRingtone,
        [RequiredFeatures(Feature.DoorCall)]
        SpeakerVolume,
        [RequiredFeatures(Feature.DoorCall)]
        MicrophoneGain,
        /// <summary>
        /// The leading string selects the platform-plus-features constructor, so this setting also
        /// needs Device.RuntimePlatform to be Android.
        /// </summary>
        [RequiredFeatures("Android", Feature.DoorCall)]
        Vibration
    }
}
