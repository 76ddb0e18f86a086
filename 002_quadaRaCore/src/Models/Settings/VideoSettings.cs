/*
 * Keeps video playback preferences as named NotifyBase values, with some defaults chosen by
 * platform. The constructor runs SetDefault. Clone makes a defaulted instance and overwrites it
 * through Write, and Equals checks the same six stored properties that Write copies. Compare maps
 * a mismatch to the Video flag for Settings.CompareChanges.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace quadaRa.Core.Models.Settings
{
	public class VideoSettings : NotifyBase, IComaprableSettings<VideoSettings>
	{
		private const int DefaultDesiredFramerate = 25;
		private const int DefaultAndroidBufferSize = 256;
		private const int DefaultIOSBufferSize = 64;

		public int DesiredFramerate 
		{
			get { return Get(nameof(DesiredFramerate)); }
			set { Set(value, nameof(DesiredFramerate)); }
		}

		public int BufferSize 
		{
			get { return Get(nameof(BufferSize)); }
			set { Set(value, nameof(BufferSize)); }
		}

		public int RenderHeight
		{
			get { return Get(nameof(RenderHeight)); }
			set { Set(value, nameof(RenderHeight)); }
		}

        public ScreenOrientation LockedScreenOrientation
        {
            get { return Get(nameof (LockedScreenOrientation)); }
            set { Set(value, nameof(LockedScreenOrientation));}
        }

		/// <summary>
		/// The value comes from RenderHeight, so it is left out of JSON and out of Write and
		/// Equals.
		/// </summary>
		[JsonIgnore]
		public int RenderWidth
		{
			// Width of a 4:3 frame: the default height 390 gives 390 * 4 / 3.0 = 520; a height of
			// 391 gives 521.33, which Convert.ToInt32 rounds to 521.
			get { return Convert.ToInt32(RenderHeight * 4 / 3.0); }
		}

		public bool UseOSDecoder
		{
			get { return Get(nameof(UseOSDecoder)); }
			set { Set(value, nameof(UseOSDecoder)); }
		}

        public VideoScaleType VideoScaling
        {
            get { return Get(nameof(VideoScaling)); }
			set { Set(value, nameof(VideoScaling)); }
        }

		public VideoSettings()
		{
			SetDefault();
		}

		public void SetDefault()
		{
			RenderHeight = 390;
			DesiredFramerate = DefaultDesiredFramerate;
			UseOSDecoder = false;

			// Only iOS and Android set BufferSize here; on any other platform it keeps whatever
			// value it had before SetDefault.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					BufferSize = DefaultIOSBufferSize;
					break;
				case Device.Android:
					BufferSize = DefaultAndroidBufferSize;
					break;
			}
            LockedScreenOrientation = ScreenOrientation.None;
            VideoScaling = VideoScaleType.Fit;
		}

		public VideoSettings Clone()
		{
			var clone = new VideoSettings();
			clone.Write(this);
			return clone;
		}

		/// <summary>
		/// Each value is copied as stored, BufferSize included, so a clone keeps the source's
		/// buffer size and not the default of the current platform.
		/// </summary>
		public void Write(VideoSettings newVideoSettings)
        {
			DesiredFramerate = newVideoSettings.DesiredFramerate;
			BufferSize = newVideoSettings.BufferSize;
			RenderHeight = newVideoSettings.RenderHeight;
			UseOSDecoder = newVideoSettings.UseOSDecoder;
            LockedScreenOrientation = newVideoSettings.LockedScreenOrientation;
            VideoScaling = newVideoSettings.VideoScaling;
        }

        public override bool Equals(object obj)
        {
            var value = false;

            if (obj is VideoSettings newSettings)
                value = DesiredFramerate.Equals(newSettings.DesiredFramerate)
                        && BufferSize.Equals(newSettings.BufferSize)
                        && RenderHeight.Equals(newSettings.RenderHeight)
                        && UseOSDecoder.Equals(newSettings.UseOSDecoder)
                        && LockedScreenOrientation.Equals(newSettings.LockedScreenOrientation)
                        && VideoScaling.Equals(newSettings.VideoScaling);

            return value;
        }

        public override int GetHashCode() {
           return base.GetHashCode();
        }

		public SettingsChanged Compare(VideoSettings other)
		{
			// A single difference, e.g. UseOSDecoder switched on, yields Video; Settings merges it
			// with the flags of the other sections.
			if (!Equals(other)) 
			    return SettingsChanged.Video;

            return SettingsChanged.None;
		}
	}
}
