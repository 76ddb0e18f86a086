/*
 * Base for pages that pick a ringtone from the .wav files in the Ringtones assets. The subclass
 * passes a getter and setter that decide which stored sound is shown and changed. The constructor
 * builds the list with nothing selected, and Initialize then marks the stored sound. Each tap on a
 * different item moves the selection, stops playback, plays the new file at the door bell volume
 * and stores its name with the .wav suffix. Playback is stopped when the view model lifetime ends,
 * and going back always saves settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Config
{
    public abstract class RingtoneSelectionViewModel : BaseSettingsViewModel
    {
        private const string AudioFileNameEnding = ".wav";
        private readonly IFileAccess _fileAccess;
        private readonly IAudioPlayerService _audioPlayerService;
        private readonly ISettingsService _settingsService;

        public ObservableCollection<RingtoneViewItem> SoundFileNames { get; private set; }
        public ReactiveCommand<RingtoneViewItem> SoundFileNameSelectedCommand { get; private set; }

        private AudioSettings AudioSettings => _settingsService.CurrentSettings.CurrentAudioSettings;

        private RingtoneViewItem _currentSelectedItem;

        /// <summary>
        /// Supplied by the subclass. Initialize strips a .wav suffix from the returned value before
        /// comparing it with item names.
        /// </summary>
        private readonly Func<string> _getCurrentSound;
        private readonly Action<string> _setSound;

        public RingtoneSelectionViewModel(
            IFileAccess fileAccess,
            IAudioPlayerService audioPlayerService,
            ISettingsService settingsService,
            Func<string> getCurrentSound,
            Action<string> setSound,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IConfigSettingAvailability configSettingAvailability,
            IGalreRo galreRo) : base(logProvider, navigationService, galreRo, configSettingAvailability)
        {
            _settingsService = settingsService;
            _audioPlayerService = audioPlayerService;
            _fileAccess = fileAccess;
            _getCurrentSound = getCurrentSound;
            _setSound = setSound;
            SoundFileNameSelectedCommand = new ReactiveCommand<RingtoneViewItem>();
            SoundFileNames = new ObservableCollection<RingtoneViewItem>();
            CanGoBack.Value = true;
            // Going back saves unconditionally, without asking for confirmation.
            GoBackCommand = new ReactiveAsyncCommand(OnGoBack);

            var assetFilePaths =
                _fileAccess.GetAssetFilePaths("Ringtones", "wav");

            var audioFileNames = assetFilePaths
                .Select(path => _fileAccess.GetFileName(path).Replace(AudioFileNameEnding, ""));

            foreach (var audioFileName in audioFileNames)
            {
                SoundFileNames.Add(new RingtoneViewItem(false, audioFileName));
            }
        }

        private async Task<bool> OnGoBack()
        {
            _settingsService.Save();
            return await NavigationService.Close(this);
        }

        public override async Task Initialize()
        {
            // Example: a stored value of Chime.wav becomes Chime and selects the item named Chime.
            // With no matching asset nothing is selected and _currentSelectedItem stays null.
            var currentSoundFileName = _getCurrentSound.Invoke().Replace(AudioFileNameEnding, string.Empty);
            _currentSelectedItem = SoundFileNames.FirstOrDefault(x => x.Name.Equals(currentSoundFileName));
            if (_currentSelectedItem != null)
            {
                _currentSelectedItem.IsSelected = true;
            }
            
            // DistinctUntilChanged drops only consecutive repeats of the same item. The first tap
            // goes through even when it hits the item that Initialize already selected.
            SoundFileNameSelectedCommand
                .DistinctUntilChanged()
                .Subscribe(
                    selectedRingtoneViewItem =>
                    {
                        // Clears the old highlight before setting the new one, so only one item
                        // shows as selected.
                        if (_currentSelectedItem != null)
                        {
                            _currentSelectedItem.IsSelected = false;
                        }
                        _currentSelectedItem = selectedRingtoneViewItem;
                        _currentSelectedItem.IsSelected = true;

                        // Stops the previous preview so the new one does not overlap it.
                        _audioPlayerService.Stop();
                        var newSoundFile = _currentSelectedItem.Name + AudioFileNameEnding;
                        // The preview uses DoorBellVolume whichever sound the subclass edits.
                        _audioPlayerService.PlayFile(newSoundFile, false, false, AudioSettings.DoorBellVolume)
                            .Subscribe().DependsOn(ViewModelLifeTime);
                        _setSound.Invoke(newSoundFile);
                    })
                .DependsOn(ViewModelLifeTime);

            // Stops playback when the view model lifetime ends, so a preview does not keep
            // sounding after leaving the page.
            Disposable.Create(_audioPlayerService.Stop)
                .DependsOn(ViewModelLifeTime);
            await Task.CompletedTask;
        }
    }

    /// <summary>
    /// Row in the ringtone list; its setters raise PropertyChanged so the selection highlight
    /// follows IsSelected.
    /// </summary>
    public class RingtoneViewItem : MvxNotifyPropertyChanged
    {
        private bool _isSelected;
        private string _name;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public RingtoneViewItem(bool isSelected, string name)
        {
            IsSelected = isSelected;
            Name = name;
        }
    }
}
