using System;
using Android.Media;
using Android.Media.Audiofx;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Droid.Services
{
    public partial class AudioRecordingService
    {
        /// <summary>
        /// Records mono 16-bit PCM from the microphone, tuned for voice calls, with the device's
        /// noise suppression and echo cancelling where it has them, and feeds the mu-law packets
        /// to the subscribers of OnNewMulawPacket.
        /// </summary>
        private void StartAudioRecorder(int sampleRate, float volume)
        {
            _volume = volume;
            var bufferSize = AudioRecord.GetMinBufferSize(sampleRate, ChannelIn.Mono, Encoding.Pcm16bit);
            _recorder = new AudioRecord(AudioSource.VoiceCommunication, sampleRate, ChannelIn.Mono, Encoding.Pcm16bit, bufferSize * 2);

            _doNoiseSuppression = NoiseSuppressor.IsAvailable;
            if (_doNoiseSuppression)
            {
                _nsp = NoiseSuppressor.Create(_recorder.AudioSessionId);
                _nsp?.SetEnabled(true);
            }

            // The canceller of an earlier recording belongs to that recorder's session.
            _echoCanceler?.Release();
            _echoCanceler = AcousticEchoCanceler.IsAvailable ? AcousticEchoCanceler.Create(_recorder.AudioSessionId) : null;
            _echoCanceler?.SetEnabled(true);

            _recorder.StartRecording();
            _encodingDisposable.Disposable = OnSampleRecorded()
                .Subscribe(_packetSubject.OnNext, e => _logger.LogException(e, category: LogCategory.Audio));
        }
    }
}
