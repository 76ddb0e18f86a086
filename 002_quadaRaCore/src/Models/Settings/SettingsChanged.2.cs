/*
 * Bit flags in a 64-bit value recording which settings changed, one byte per group: accounts,
 * general, audio with a bit per setting, video, then cached settings.
 */
using System;

namespace quadaRa.Core.Models.Settings
{
    [Flags]
    public enum SettingsChanged : ulong
    {
        None                    = 0x0000_0000_0000_0000,
        /// <summary>
        /// Any and All cover the five group bytes, bits 0 to 39.
        /// </summary>
        Any                     = 0x0000_00FF_FFFF_FFFF,
        All                     = Any,

        //Accounts
        Accounts                = 0x0000_0000_0000_00FF,

        //General
        General                 = 0x0000_0000_0000_FF00,

        //Audio
        Audio                   = 0x0000_0000_00FF_0000,
        AudioDoorBellSound      = 0x0000_0000_0001_0000,
        AudioDoorBellVolume     = 0x0000_0000_0002_0000,
        AudioTalkVolume         = 0x0000_0000_0004_0000,
        AudioRecVolume          = 0x0000_0000_0008_0000,
        AudioDoVibrate          = 0x0000_0000_0010_0000,
        AudioDoRing             = 0x0000_0000_0020_0000,
        AudioDoNoiseSuppression = 0x0000_0000_0040_0000,
        AudioFloorBellSound     = 0x0000_0000_0080_0000,

        //Video
        Video                   = 0x0000_0000_FF00_0000,

        //Cached Settings
        Cached                  = 0x0000_00FF_0000_0000
    }

    public static class SettingsChangedExtensions
    {
        /// <summary>
        /// Works in both directions, e.g. AudioTalkVolume.Has(Audio) and Audio.Has(AudioDoRing) are
        /// both true; None.Has(x) is always false.
        /// </summary>
        public static bool Has(this SettingsChanged settings, SettingsChanged mask)
        {
            // True when any bit of the mask is set.
            return (settings & mask) != 0;
        }
    }
}
