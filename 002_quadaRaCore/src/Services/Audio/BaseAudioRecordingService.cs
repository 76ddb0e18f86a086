/*
 * Builds one shared observable of mu-law packets, created lazily under _lock, from packets that
 * subclasses push into _packetSubject. While the microphone is muted each packet is replaced by a
 * silence packet. TryBegin starts capture through the Prepare hook, End(false) runs when the chain
 * is disposed, and any error is logged and forces Stop. Subclasses implement Start, Stop and
 * IsRunning.
 */
using quadaRa.Core.Common;
using quadaRa.Core.Models;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace quadaRa.Core.Services.Audio
{
    public abstract class BaseAudioRecordingService : IAudioRecordingService
    {
        protected readonly object _lock = new object();
        /// <summary>
        /// One packet of AudioSilenceByte; the same array instance goes out for every muted packet.
        /// </summary>
        protected readonly byte[] _silence = new byte[Constants.AudioPacketDataSize].Select(_ => Constants.AudioSilenceByte).ToArray();
        protected readonly Subject<byte[]> _packetSubject = new Subject<byte[]>();
        protected readonly ILogger _logger;
        protected IObservable<byte[]> _onNewMulawPacket;
        protected readonly ICallControlService _callControlService;

        protected BaseAudioRecordingService(ILogger logger,
            ICallControlService callControlService)
        {
            _callControlService = callControlService;
            _logger = logger;
        }

        public IObservable<byte[]> OnNewMulawPacket()
        {
            using (_lock.Lock())
            {
                if (_onNewMulawPacket == null)
                {
                    // WithLatestFrom emits nothing until OnMicrophoneMuted has produced at least
                    // one value, so packets arriving before that are dropped.
                    _onNewMulawPacket = _packetSubject
                    .WithLatestFrom(_callControlService.OnMicrophoneMuted(), (packet, mute) => (packet, mute))
                    .Select(packetAndmute => packetAndmute.mute ? _silence : packetAndmute.packet)
                    .Prepare(TryBegin)
                    .DoError(e =>
                    {
                        _logger.LogException(e, category: Models.Logger.LogCategory.Audio);
                        End(true);
                    })
                    .OnDispose(() => End(false))
                    .Schedule(CreateOn.TaskPool, NextOn.NewThread);
                }
            }

            return _onNewMulawPacket;
        }

        private void TryBegin()
        {
            // Start runs only while the subject has no observers, so capture begins for the first
            // subscriber and not again for later ones.
            if (!_packetSubject.HasObservers)
            {
                try
                {
                    Start();
                }
                catch (Exception e)
                {
                    _logger.LogException(e, category: Models.Logger.LogCategory.Audio);
                }
            }
        }

        private void End(bool force)
        {
            // Read as force || (no observers && not disposed): an error always stops, while a
            // normal dispose stops only once the last observer has gone.
            if (force || !_packetSubject.HasObservers && !_packetSubject.IsDisposed)
            {
                try
                {
                    Stop();
                }
                catch (Exception e)
                {
                    _logger.LogException(e, category: Models.Logger.LogCategory.Audio);
                }
            }
        }
        public abstract bool IsRunning { get; }
        public abstract void Start();
        public abstract void Stop(bool withDispose = true);
    }
}
