/*
 * Bundles the account list with the audio, video and general settings sections, and can copy them,
 * compare them and report which sections differ. CompareChanges asks each section for its own flag
 * and merges them into one SettingsChanged value.
 */
using System.Collections.Generic;
using System.Linq;
using quadaRa.Core.Services.Api;

namespace quadaRa.Core.Models.Settings
{
	public class Settings : NotifyBase
	{	
        public List<Account> Accounts { get; set; }
        public AudioSettings CurrentAudioSettings { get; set; }
        public VideoSettings CurrentVideoSettings { get; set; }
        public GeneralSettings CurrentGeneralSettings { get; set; }

        public Settings()
		{
            Accounts = new List<Account>();
            CurrentAudioSettings = new AudioSettings();
            CurrentVideoSettings = new VideoSettings();
            CurrentGeneralSettings = new GeneralSettings();
		}

		public Settings Clone()
		{
			return new Settings
			{         
                Accounts = Accounts.ToList(),
                CurrentAudioSettings = CurrentAudioSettings.Clone(),
                CurrentVideoSettings = CurrentVideoSettings.Clone(),
                CurrentGeneralSettings = CurrentGeneralSettings.Clone()
			};
		}

		public override bool Equals(object obj)
        {
            var value = false;

            if (obj is Settings newSettings) 
                value = CurrentAudioSettings.Equals(newSettings.CurrentAudioSettings)
                    && Accounts.SequenceEqual(newSettings.Accounts)
                    && CurrentGeneralSettings.Equals(newSettings.CurrentGeneralSettings)
                    && CurrentVideoSettings.Equals(newSettings.CurrentVideoSettings);

            return value;
        }

        public SettingsChanged CompareChanges(Settings oldSettings)
        {
            // Any account difference reports All, whose bits cover every section flag.
            var account = Accounts.SequenceEqual(oldSettings.Accounts) ? SettingsChanged.None : SettingsChanged.All;

            // For example, equal accounts with general and video changed give 0x2 | 0x8 = 0xA, so
            // Has(General) and Has(Video) are both true.
            var general = CurrentGeneralSettings.Compare(oldSettings.CurrentGeneralSettings);
            var audio = CurrentAudioSettings.Compare(oldSettings.CurrentAudioSettings);
            var video = CurrentVideoSettings.Compare(oldSettings.CurrentVideoSettings);

            // The section results are ORed so that several changed sections are all reported.
            return (SettingsChanged)((long)account | (long)general | (long)audio | (long)video);
        }

        public override int GetHashCode() {
           return base.GetHashCode();
        }
    }
}
