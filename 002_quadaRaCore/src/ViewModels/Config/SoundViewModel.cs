/*
 * Edits the audio settings through bound properties for talk, record and bell volume and for the
 * vibrate and ring switches. Each setter writes to the current AudioSettings and raises a change
 * notification. ChangeVolumeCommand plays the stored door bell sound at the chosen volume as a
 * preview. DefaultAudioCommand resets the audio settings but keeps the door bell sound, and
 * closing saves any pending setting changes. Playback is stopped when the view model lifetime
 * ends.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Config
{
    public class SoundViewModel : BaseSettingsViewModel
    {
        private readonly ISettingsService _settingsService;
        private readonly IAudioPlayerService _audioPlayerService;
        /// <summary>
        /// Holds the current preview subscription. A SerialDisposable disposes its previous value
        /// when a new one is assigned, and this one is itself tied to the view model lifetime.
        /// </summary>
        private readonly SerialDisposable _currentlyPlayingDisposable;
        private AudioSettings AudioSettings => _settingsService.CurrentSettings.CurrentAudioSettings;

        public float TalkVolume
        {
            get => AudioSettings.TalkVolume;
            set
            {
                AudioSettings.TalkVolume = value;
                RaisePropertyChanged(() => TalkVolume);
            }
        }

        public float RecVolume
        {
            get => AudioSettings.RecVolume;
            set
            {
                AudioSettings.RecVolume = value;
                RaisePropertyChanged(() => RecVolume);
            }
        }

        public float BellVolume
        {
            get => AudioSettings.DoorBellVolume;
            set
            {
                AudioSettings.DoorBellVolume = value;
                RaisePropertyChanged(() => BellVolume);
            }
        }

        public bool DoVibrate
        {
            get => AudioSettings.DoVibrate;
            set
            {
                AudioSettings.DoVibrate = value;
                RaisePropertyChanged(() => DoVibrate);
            }
        }

        public bool DoRing
        {
            get => AudioSettings.DoRing;
            set
            {
                AudioSettings.DoRing = value;
                RaisePropertyChanged(() => DoRing);
            }
        }

        public MvxCommand<VolumeType> ChangeVolumeCommand { get; private set; }
        public MvxCommand DefaultAudioCommand { get; private set; }

        public SoundViewModel(
            ISettingsService settingsService,
            IAudioPlayerService audioPlayerService,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IConfigSettingAvailability configSettingAvailability,
            IGalreRo galreRo)
            : base(logProvider, navigationService, galreRo, configSettingAvailability)
        {
            _settingsService = settingsService;
            _audioPlayerService = audioPlayerService;
            _currentlyPlayingDisposable = new SerialDisposable().DependsOn(ViewModelLifeTime);
            // Stops playback when the view model is torn down, so a preview does not outlive the
            // page.
            Disposable.Create(_audioPlayerService.Stop).DependsOn(ViewModelLifeTime);
            ChangeVolumeCommand = new MvxCommand<VolumeType>(OnChangeVolume);
            DefaultAudioCommand = new MvxCommand(OnDefaultAudio);
            GoBackCommand = new ReactiveAsyncCommand(OnClose);
            CanGoBack.Value = true;
        }

        private void OnDefaultAudio()
        {
            // Saved before SetDefault and restored after it, so the chosen door bell ringtone
            // survives the reset.
            var oldDoorBell = AudioSettings.DoorBellSound;
            AudioSettings.SetDefault();
            AudioSettings.DoorBellSound = oldDoorBell;
            // Each value is assigned back to its own property only to run the setter and raise
            // PropertyChanged, so bound controls show the defaults.
            DoVibrate = AudioSettings.DoVibrate;
            DoRing = AudioSettings.DoRing;
            RecVolume = AudioSettings.RecVolume;
            TalkVolume = AudioSettings.TalkVolume;
            BellVolume = AudioSettings.DoorBellVolume;
        }

        private async Task<bool> OnClose()
        {
            if (_settingsService.Changes.Has(SettingsChanged.Any))
            {
                _settingsService.Save();
            }

            return await NavigationService.Close(this);
        }

        private void OnChangeVolume(VolumeType type)
        {
            // Any VolumeType other than TalkVolume or BellVolume leaves this at 0, so the preview
            // plays at volume 0.
            var volume = 0f;
            switch (type)
            {
                case VolumeType.TalkVolume:
                    volume = AudioSettings.TalkVolume;
                    break;
                case VolumeType.BellVolume:
                    volume = AudioSettings.DoorBellVolume;
                    break;
            }

            // The door bell sound serves as the test sound for both volume types. Errors are
            // logged, and the subscription is tied to _currentlyPlayingDisposable instead of
            // directly to the lifetime.
            _audioPlayerService.PlayFile(AudioSettings.DoorBellSound, false, false, volume)
                .LogError()
                .Subscribe()
                .DependsOn(_currentlyPlayingDisposable);
        }
    }
}
