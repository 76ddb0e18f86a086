/*
 * Holds the app's general preferences as named values kept by the NotifyBase store, and offers
 * copying, equality and a change check for them. The constructor sets the defaults. Write copies
 * each stored property from another instance, and Clone builds a fresh instance and runs Write on
 * it. Equals compares the same properties that Write copies. Compare turns a mismatch into the
 * General flag, which Settings.CompareChanges merges with the other sections.
 */
using System;
using System.Collections.Generic;
using quadaRa.Core.Models.DoorCam;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Android;

namespace quadaRa.Core.Models.Settings
{
    public class GeneralSettings : NotifyBase, IComaprableSettings<GeneralSettings>
    {

        private const int DefaultDoorCallFetchCount = 10;

        /// <summary>
        /// Write, Clone and Equals leave this out, so a clone starts with the empty dictionary from
        /// the constructor and differing names never count as a change.
        /// </summary>
        public Dictionary<string, string> CompartmentNames;

        public GeneralSettings()
        {
            // Both version strings start null until a real version is stored.
            LastInstalledVersion = new VersionInfo(null, null);
            DoorCallFetchCount = DefaultDoorCallFetchCount;
            AttachLogOnFeedbackOrCrash = true;
            LogLevel = LogLevel.Debug;

            HasVideoPreview = true;
            CompartmentNames = new Dictionary<string, string>();
        }

        public bool HasAcceptedEula
        {
            get { return Get(nameof(HasAcceptedEula)); }
            set { Set(value, nameof(HasAcceptedEula)); }
        }

        public bool HasVideoPreview
        {
            get { return Get(nameof(HasVideoPreview)); }
            set { Set(value, nameof(HasVideoPreview)); }
        }

        public bool HasViewedOnBoarding
        {
            get { return Get(nameof(HasViewedOnBoarding)); }
            set { Set(value, nameof(HasViewedOnBoarding)); }
        }

        public VersionInfo LastInstalledVersion
        {
            get { return Get(nameof(LastInstalledVersion)); }
            set { Set(value, nameof(LastInstalledVersion)); }
        }
        public int DoorCallFetchCount
        {
            get { return Get(nameof(DoorCallFetchCount)); }
            set { Set(value, nameof(DoorCallFetchCount)); }
        }
        public bool AttachLogOnFeedbackOrCrash

        {
            // The stored value is the negation of the public one: setting true stores false, and a
            // stored false reads back as true, so anything reading the raw entry by this name sees
            // the opposite meaning.
            get { return !Get(nameof(AttachLogOnFeedbackOrCrash)); }
            set { Set(!value, nameof(AttachLogOnFeedbackOrCrash)); }
        }
        public LogLevel LogLevel
        {
            get { return Get(nameof(LogLevel)); }
            set { Set(value, nameof(LogLevel)); }
        }
        public bool DidSeeDemoModeFeedbackDialog
        {
            get { return Get(nameof(DidSeeDemoModeFeedbackDialog)); }
            set { Set(value, nameof(DidSeeDemoModeFeedbackDialog)); }
        }
        public bool IsDeveloperModeActive
        {
            get { return Get(nameof(IsDeveloperModeActive)); }
            set { Set(value, nameof(IsDeveloperModeActive)); }
        }

		public string SmartHomeIP
		{
			get { return Get(nameof(SmartHomeIP)); }
			set { Set(value, nameof(SmartHomeIP)); }
		}

        public GeneralSettings Clone()
        {
            var clone = new GeneralSettings();
            clone.Write(this);
            return clone;
        }

        public void Write(GeneralSettings newGeneralSettings)
        {
            HasAcceptedEula = newGeneralSettings.HasAcceptedEula;
            HasVideoPreview = newGeneralSettings.HasVideoPreview;
            HasViewedOnBoarding = newGeneralSettings.HasViewedOnBoarding;
            // Copies the reference, so both instances then share one VersionInfo object.
            LastInstalledVersion = newGeneralSettings.LastInstalledVersion;
            DoorCallFetchCount = newGeneralSettings.DoorCallFetchCount;
            // The value passes through both negations, so the public value is copied unchanged.
            AttachLogOnFeedbackOrCrash = newGeneralSettings.AttachLogOnFeedbackOrCrash;
            LogLevel = newGeneralSettings.LogLevel;
            DidSeeDemoModeFeedbackDialog = newGeneralSettings.DidSeeDemoModeFeedbackDialog;
            IsDeveloperModeActive = newGeneralSettings.IsDeveloperModeActive;
            SmartHomeIP = newGeneralSettings.SmartHomeIP;
        }

		public override bool Equals(object obj)
		{
            var value = false;

            // Any object that is not a GeneralSettings, including null, gives false; otherwise
            // every property copied by Write must match, with the version compared by its two
            // strings.
            if (obj is GeneralSettings newSettings)
                value = HasAcceptedEula.Equals(newSettings.HasAcceptedEula)
                	&& HasVideoPreview.Equals(newSettings.HasVideoPreview)
                    && HasViewedOnBoarding.Equals(newSettings.HasViewedOnBoarding)
                    && LastInstalledVersion.Equals(newSettings.LastInstalledVersion)
                    && DoorCallFetchCount.Equals(newSettings.DoorCallFetchCount)
                    && AttachLogOnFeedbackOrCrash.Equals(newSettings.AttachLogOnFeedbackOrCrash)
                    && LogLevel == newSettings.LogLevel
                    && DidSeeDemoModeFeedbackDialog == newSettings.DidSeeDemoModeFeedbackDialog
                    && IsDeveloperModeActive == newSettings.IsDeveloperModeActive
                    && SmartHomeIP == newSettings.SmartHomeIP;

            return value;
		}

		public SettingsChanged Compare(GeneralSettings other)
		{
			// A single difference, e.g. DoorCallFetchCount 10 against 20, yields General; equal
			// settings yield None.
			if (!Equals(other)) 
			    return SettingsChanged.General;

            return SettingsChanged.None;
		}
	}
}
