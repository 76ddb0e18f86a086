/*
 * Builds the incoming-call settings menu as a list of tappable items. There is one item for the
 * door bell ringtone, one for the floor bell ringtone and one for the volume/vibration page, and
 * each is added only when IsConfigItemVisible allows it. Initialize builds the list from the first
 * active account, then subscribes to bcm.ActiveAccounts so that each non-empty account list
 * rebuilds the items and reloads the page. ViewAppearing fills the ringtone items' side text with
 * the currently stored sound name, so the text is current again after returning from a selection
 * page. Closing asks whether to keep pending audio changes, then saves or undoes them before
 * navigating away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels.Config
{
    public class IncomingCallsConfigViewModel : BaseSettingsViewModel
    {
        private readonly IFeedbackService _feedbackService;
        private readonly IUserDialogs _userDialogs;
        private readonly ISettingsService _settingsService;
        private readonly IAccountManager _accountManager;
        /// <summary>
        /// Ringtone names without the .wav suffix, read once in the constructor from the Ringtones
        /// assets. They are used only to find the display name of the current door and floor bell
        /// sounds.
        /// </summary>
        private readonly List<string> _soundFileNames;
        /// <summary>
        /// Kept so ViewAppearing can update the side text of the ringtone items; stays null while
        /// the matching item has never been created.
        /// </summary>
        private IncomingCallConfigViewItem _doorBellSoundConfigItem;
        private IncomingCallConfigViewItem _floorBellSoundConfigItem;

        public MvxCommand<IncomingCallConfigViewItem> IncomingCallsConfigViewItemSelectedCommand { get; }
        public List<IncomingCallConfigViewItem> IncomingCallsConfigViewItems { get; private set; } =
            new List<IncomingCallConfigViewItem>();

        public IncomingCallsConfigViewModel(
            IFeedbackService feedbackService,
            IUserDialogs userDialogs,
            ISettingsService settingsService,
            IFileAccess fileAccess,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IConfigSettingAvailability configSettingAvailability,
            IGalreRo galreRo,
            IAccountManager accountManager)
            : base(logProvider, navigationService, galreRo, configSettingAvailability)
        {
            _accountManager = accountManager;
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _feedbackService = feedbackService;
            // Example: an asset file named Chime.wav yields Chime. Replace removes every
            // occurrence of .wav in the name, not only a trailing one.
            _soundFileNames = fileAccess
                .GetAssetFilePaths("Ringtones", "wav")
                .Select(path => fileAccess.GetFileName(path).Replace(".wav", ""))
                .ToList();

            GoBackCommand = new ReactiveAsyncCommand(OnClose, () => CanGoBack);
            // Each item carries its own action, so selecting an item just runs that action.
            IncomingCallsConfigViewItemSelectedCommand = new MvxCommand<IncomingCallConfigViewItem>(x =>
                x.OnClick.Invoke());
            CanGoBack.Value = true;

            Title = Translate("Config");
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Builds the list once from the current value before subscribing, so the page has
            // items even if the account list never changes afterwards.
            CreateConfigViewItems(bcm.ActiveAccounts.Value.FirstOrDefault());
            UpdateConfigViewItemsWhenAccountChanges();
        }
        
        private void UpdateConfigViewItemsWhenAccountChanges()
        {
            // The null-conditional and FirstOrDefault turn a null or empty account list into null
            // before WhereNotNull, so only a list with at least one account triggers a rebuild.
            // The subscription ends with ViewModelLifeTime.
            bcm.ActiveAccounts.Select(
                    accs => accs?.FirstOrDefault()
                )
                .WhereNotNull()
                .Do(_ => CreateConfigViewItems(bcm.ActiveAccounts.Value.FirstOrDefault()))
                .Do(_ =>
                {
                    // reset the NavigationService in order to not depend on a specific, no longer existent view
                    NavigationService.ChangePresentation(new CoreApp.ReloadPagePresentationHint(GetType()));
                })
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Reads and writes the general settings object directly and raises no change notification
        /// itself.
        /// </summary>
        public bool RequestHasVideoPreview
        {
            get => _settingsService.CurrentSettings.CurrentGeneralSettings.HasVideoPreview;
            set => _settingsService.CurrentSettings.CurrentGeneralSettings.HasVideoPreview = value;
        }

        private void CreateConfigViewItems(IAccount firstAccount)
        {
            // A fresh list is built and then swapped in whole, so bindings receive a new instance
            // rather than an in-place change.
            var newItems = new List<IncomingCallConfigViewItem>();

            if ((bool) IsConfigItemVisible(ConfigSetting.Ringtone))
            {
                _doorBellSoundConfigItem = new IncomingCallConfigViewItem(
                    Translate("Ringtone"), "ic_bell.png", async () => await ShowDoorBellViewModel());
                newItems.Add(_doorBellSoundConfigItem);
            }

            if ((bool) IsConfigItemVisible(ConfigSetting.FloorBellRingtone))
            {
                _floorBellSoundConfigItem = new IncomingCallConfigViewItem(
                    Translate("FloorBellRingtone"), "ic_bell.png", async () => await ShowFloorBellViewModel());
                newItems.Add(_floorBellSoundConfigItem);
            }

            // One entry covers three settings and is shown when IsConfigItemVisible accepts the
            // combination of speaker volume, microphone gain and vibration. On Android its label
            // also mentions vibration.
            if ((bool) IsConfigItemVisible(ConfigSetting.SpeakerVolume, ConfigSetting.MicrophoneGain, ConfigSetting.Vibration))
            {
                newItems.Add(new IncomingCallConfigViewItem(
                    Translate(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "VolumeVibration" : "Volume"),
                    "ic_volume.png", async () => await ShowSoundViewModel()));
            }

            IncomingCallsConfigViewItems = newItems;
            // Raised for every property because the list reference itself was replaced.
            this.RaiseAllPropertiesChanged();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            
            // IsDemoModeActive is re-announced on each appearance so bindings pick up its current
            // value.
            this.RaisePropertyChanged(() => IsDemoModeActive);

            if (_doorBellSoundConfigItem != null)
            {
                // Example: a stored DoorBellSound of Chime.wav is trimmed to Chime and matched
                // exactly against the asset names. A stored sound with no matching asset sets the
                // side text to null.
                _doorBellSoundConfigItem.OptionalText = _soundFileNames.FirstOrDefault(x =>
                    x.Equals(_settingsService.CurrentSettings.CurrentAudioSettings.DoorBellSound
                        .Replace(".wav", string.Empty)));
            }
            
            if (_floorBellSoundConfigItem != null)
            {
                _floorBellSoundConfigItem.OptionalText = _soundFileNames.FirstOrDefault(x =>
                    x.Equals(_settingsService.CurrentSettings.CurrentAudioSettings.FloorBellSound
                        .Replace(".wav", string.Empty)));
            }
        }

        private async Task ShowDoorBellViewModel()
        {
            await Navigate<DoorbellViewModel>();
        }

        private async Task ShowFloorBellViewModel()
        {
            await Navigate<FloorBellViewModel>();
        }

        private async Task ShowSoundViewModel()
        {
            await Navigate<SoundViewModel>();
        }

        /// <summary>
        /// Only audio changes trigger the prompt. Yes persists them and No rolls them back, and in
        /// both cases the page then closes.
        /// </summary>
        private async Task<bool> OnClose()
        {
            if (_settingsService.Changes.Has(SettingsChanged.Audio))
            {
                if (await _userDialogs.ConfirmAsync(Translate("AskSave"), Translate("Warning"),
                    Translate("Yes"), Translate("No")))
                {
                    await _settingsService.Save();
                }
                else
                {
                    _settingsService.Undo();
                }
            }

            return await NavigationService.Close(this);
        }
    }

    /// <summary>
    /// Observable menu entry. Each setter raises PropertyChanged, so bound views follow changes to
    /// text, icon, side text, connection status or active flag.
    /// </summary>
    public class IncomingCallConfigViewItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so a new item is active unless it is set otherwise.
        /// </summary>
        private bool _isActive = true;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                RaisePropertyChanged(() => IsActive);
            }
        }

        private string _text;
        private string _image;
        private AccountStatus? _connectionStatus;
        private string _optionalText;

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public string OptionalText
        {
            get => _optionalText;
            set
            {
                _optionalText = value;
                RaisePropertyChanged(() => OptionalText);
            }
        }
        
        public AccountStatus? ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged(() => ConnectionStatus);
            }
        }

        public Action OnClick { get; set; }

        /// <summary>
        /// Assigns through the property setters, which raise PropertyChanged for each value during
        /// construction.
        /// </summary>
        public IncomingCallConfigViewItem(string text, string image, Action onClick, string optionalText = null)
        {
            Text = text;
            Image = image;
            OnClick = onClick;
            OptionalText = optionalText;
        }
    }
}
