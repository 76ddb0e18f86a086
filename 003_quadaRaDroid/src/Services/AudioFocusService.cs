/*
 * Requests and gives up audio focus for calls and ringing, choosing by the device's SDK level
 * between the pre-Android-8 stream-based API and the AudioFocusRequest API. One listener instance
 * serves both paths, so on older devices abandoning focus names the same listener that requested
 * it. On newer devices the request object is kept only when focus was granted, and release
 * abandons that stored request.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;

namespace quadaRa.Droid.Services
{
    public class AudioFocusService : IAudioFocusService
    {
        /// <summary>
        /// Set only when a request was granted; ReleaseAudioFocus uses it to abandon that same
        /// request on API 26 and later.
        /// </summary>
        private AudioFocusRequestClass _audioFocusRequestClass;
        private MyAudioFocusListener audioFocusListener = new MyAudioFocusListener();
        /// <summary>
        /// Evaluated once per instance; SDK level 26 is Android 8.0, where AudioFocusRequest was
        /// added.
        /// </summary>
        private readonly bool _isOlderThanOrioDevice = (int) Build.VERSION.SdkInt < 26;

        public void RequestAudioFocus(AudioType audioType)
        {
            var audioManager = (AudioManager) Application.Context.GetSystemService(Context.AudioService);

            if (_isOlderThanOrioDevice)
            {
                // Calls use the voice-call stream and every other audio type uses the ring stream.
                var result = audioManager.RequestAudioFocus(audioFocusListener,
                    audioType == AudioType.Call ? Stream.VoiceCall : Stream.Ring, AudioFocus.Gain);
                return;
            }

            var playbackAttributes = new AudioAttributes.Builder()
                .SetUsage(audioType == AudioType.Call ? AudioUsageKind.VoiceCommunication : AudioUsageKind.VoiceCommunicationSignalling)
                .SetContentType(AudioContentType.Speech)
                .Build();

            var audioFocusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
                .SetOnAudioFocusChangeListener(audioFocusListener)
                .SetAudioAttributes(playbackAttributes)
                .Build();

            var res = audioManager.RequestAudioFocus(audioFocusRequest);

            if (res == AudioFocusRequest.Granted)
                _audioFocusRequestClass = audioFocusRequest;
        }

        public void ReleaseAudioFocus()
        {
            var audioManager = (AudioManager) Application.Context.GetSystemService(Context.AudioService);
            if (_isOlderThanOrioDevice)
            {
                audioManager.AbandonAudioFocus(audioFocusListener);
                return;
            }

            if (_audioFocusRequestClass != null)
            {
                // If no granted request was stored, nothing is abandoned.
                var res = audioManager.AbandonAudioFocusRequest(_audioFocusRequestClass);
            }
        }
    }

    internal class MyAudioFocusListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
    {
        /// <summary>
        /// Only permanent loss and gain raise FocusChanged; every other focus change, such as a
        /// transient loss or ducking, is ignored.
        /// </summary>
        public void OnAudioFocusChange(AudioFocus focusChange)
        {
            switch (focusChange)
            {
                case AudioFocus.Loss:
                {
                    FocusChanged?.Invoke(this, false);
                    break;
                }
                case AudioFocus.Gain:
                {
                    if (FocusChanged != null) FocusChanged(this, true);
                    break;
                }
            }
        }

        public event EventHandler<bool> FocusChanged;
    }
}
