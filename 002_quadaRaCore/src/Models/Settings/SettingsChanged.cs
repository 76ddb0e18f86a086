/*
 * Bit flags naming the settings sections that changed, plus a test for whether any bit of a mask
 * is set.
 */
using System;
namespace quadaRa.Core.Models.Settings
{
	[Flags]
    public enum SettingsChanged : long
	{
		None = 0,
		Account = 0x00000001,
		General = 0x00000002,
		Audio = 0x00000004,
		Video = 0x00000008,
		All = 0x000000FF,
		/// <summary>
		/// Combined mask 0xC; Has(SoftRestart) is true if either the audio bit or the video bit is
		/// set.
		/// </summary>
		SoftRestart = Audio | Video,
	}

	public static class SettingsChangedExtensions
	{
		public static bool Has (this SettingsChanged settings, SettingsChanged mask)
		{
			return (settings & mask) != 0; 
		}
	}
}
