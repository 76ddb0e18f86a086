using System;

namespace quadaRa.Core.Models.Settings
{
    /// <summary>
    /// Audio preferences with change notification; Compare reports which fields differ as flags.
    /// </summary>
    public class AudioSettings : NotifyBase, IComaprableSettings<AudioSettings>
    {
	    /// <summary>
	    /// constant for default doorbell volume.
	    /// </summary>
	    private const float DefaultDoorBellVolume = 0.75f;
	    
	    /// <summary>
	    /// constant for default talk volume.
	    /// </summary>
	    private const float DefaultTalkVolume = 0.75f;
	    
	    /// <summary>
	    /// constabt for default record volume.
	    /// </summary>
	    private const float DefaultRecVolume = 0.75f;

	    /// <summary>
	    /// constant for default doorbell sound.
	    /// </summary>
	    private const string DefaultDoorBellSound = "Klingelton1.wav";

	    /// <summary>
	    /// constant for default floorbell sound.
	    /// </summary>
	    private const string DefaultFloorBellSound = "Klingelton2.wav";

	    /// <summary>
	    /// gets or sets doorbell sound.
	    /// </summary>
		public string DoorBellSound
	    {
		    // A null stored value reads back as the default ringtone.
		    get => Get() ?? DefaultDoorBellSound;
		    set => Set(value);
		}

	    /// <summary>
	    /// gets or sets floorbell sound.
	    /// </summary>
	    public string FloorBellSound
	    {
		    get => Get() ?? DefaultFloorBellSound;
		    set => Set(value);
		}

	    /// <summary>
	    /// gets or sets doorbell volume.
	    /// </summary>
		public float DoorBellVolume
		{
			get => Get();
			set => Set(value);
		}

		/// <summary>
		/// gets or sets talk volume.
		/// </summary>
		public float TalkVolume
		{
			get => Get();
			set => Set(value);
		}
		
		/// <summary>
		/// gets or sets record volume.
		/// </summary>
		public float RecVolume
		{
			get => Get();
			set => Set(value);
		}

		/// <summary>
		/// gets or sets a value indicating whether to shake on incoming call.
		/// </summary>
		public bool DoVibrate
		{
			get => Get();
			set => Set(value);
		}

		/// <summary>
		/// gets or sets a value indicating whether to sound a ring on incoming call.
		/// </summary>
		public bool DoRing
		{
			get => Get();
			set => Set(value);
		}

		/// <summary>
		/// gets or sets a value indicating whether to activate the built-in noise suppression.
		/// </summary>
		public bool DoNoiseSuppression
		{
			get => Get();
			set => Set(value);
		}

	    /// <inheritdoc />
		public AudioSettings()
	    {
		    // Every field is set here, so a new instance never holds uninitialised values.
		    SetDefault();
	    }

	    /// <summary>
	    /// sets default values.
	    /// </summary>
	    public void SetDefault()
	    {
		    DoorBellVolume = DefaultDoorBellVolume;
		    TalkVolume = DefaultTalkVolume;
		    RecVolume = DefaultRecVolume;
		    DoVibrate = true;
		    DoRing = true;
		    DoorBellSound = DefaultDoorBellSound;
		    FloorBellSound = DefaultFloorBellSound;
		    DoNoiseSuppression = true;
	    }

	    /// <summary>
	    /// gets a clone of self.
	    /// </summary>
	    public AudioSettings Clone()
	    {
		    // The constructor fills in defaults first, then Write overwrites every field with this
		    // instance's values.
		    var newSettings = new AudioSettings();
		    newSettings.Write(this);
		    return newSettings;
	    }

	    /// <summary>
	    /// writes it's values into self.
	    /// </summary>
	    /// <param name="newAudioSettings"><see cref="AudioSettings"/> to write into self.</param>
	    public void Write(AudioSettings newAudioSettings)
	    {
		    DoorBellVolume = newAudioSettings.DoorBellVolume;
		    TalkVolume = newAudioSettings.TalkVolume;
		    RecVolume = newAudioSettings.RecVolume;
		    DoVibrate = newAudioSettings.DoVibrate;
		    DoRing = newAudioSettings.DoRing;
		    DoorBellSound = newAudioSettings.DoorBellSound;
		    FloorBellSound = newAudioSettings.FloorBellSound;
		    DoNoiseSuppression = newAudioSettings.DoNoiseSuppression;
	    }
	    /// <inheritdoc />
	    public override bool Equals(object obj)
	    {
		    return obj is AudioSettings o && Compare(o) == SettingsChanged.None;
	    }

	    /// <inheritdoc />
	    public override int GetHashCode()
	    {
		    // Stays on the base hash, so instances that are equal by value can still hash
		    // differently; do not use them as dictionary keys by value.
		    return base.GetHashCode();
	    }

	    /// <summary>
	    /// compares a given instance of <see cref="AudioSettings"/> with self.
	    /// </summary>
	    /// <param name="other"><see cref="AudioSettings"/> to compare with self.</param>
	    public SettingsChanged Compare(AudioSettings other)
	    {
		    // Each changed field sets its own bit, e.g. changed ringtone and talk volume give
		    // 0x00010000 | 0x00040000 = 0x00050000; no differences give 0, i.e.
		    // SettingsChanged.None.
		    return (SettingsChanged) ((DoorBellSound.Equals(other.DoorBellSound) ? 0L : 0x00010000) |
		                              (FloorBellSound.Equals(other.FloorBellSound) ? 0L : 0x00800000) |
		                              (DoorBellVolume.Equals(other.DoorBellVolume) ? 0L : 0x00020000) |
		                              (TalkVolume.Equals(other.TalkVolume) ? 0L : 0x00040000) |
		                              (RecVolume.Equals(other.RecVolume) ? 0L : 0x00080000) |
		                              (DoVibrate.Equals(other.DoVibrate) ? 0L : 0x00100000) |
		                              (DoRing.Equals(other.DoRing) ? 0L : 0x00200000) |
		                              (DoNoiseSuppression.Equals(other.DoNoiseSuppression) ? 0L : 0x00400000)
		    );
	    }
    }
}
