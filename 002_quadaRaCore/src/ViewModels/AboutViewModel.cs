/*
 * Backs an about screen that shows the build and store version, opens three translated links in
 * the system browser through Launcher, and toggles developer mode when the user taps quickly
 * enough. The constructor reads the version once and builds the link commands. Initialize must run
 * before taps count, because it subscribes the tap stream and hands the subscription to DependsOn
 * with this view model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Acr.UserDialogs;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.Utils.Extensions;
using Xamarin.Essentials;

namespace quadaRa.Core.ViewModels
{
    public class AboutViewModel : BaseNavigationViewModel
    {

        private readonly IMvxNavigationService _navigationService;
        private readonly IVersionService _versionService;
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogs;
        private readonly IVariables _variables;
        private readonly IDeveloperModeService _developerModeService;
        private readonly IKnowAllSchedulers _allSchedulers;

        /// <summary>
        /// Taps needed in one unbroken burst, where each tap comes no more than
        /// MaxTimeBetweenTapsUntilDevMode after the previous one.
        /// </summary>
        private const int TapsUntilDevMode = 7;
        private static readonly TimeSpan MaxTimeBetweenTapsUntilDevMode = TimeSpan.FromMilliseconds(500);

        public ICommand ShowEULACommand { get; }
        public ICommand ShowAGBCommand { get; }
        public ICommand ShowURPCommand { get; }
        public ReactiveCommand TapForDevModeCommand { get; }

        public ReactiveProperty<string> BuildVersion { get; set; }
        public ReactiveProperty<string> StoreVersion { get; set; }

        public AboutViewModel(
            IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IVersionService versionService,
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            IVariables variables,
            IDeveloperModeService developerModeService,
            IKnowAllSchedulers allSchedulers) : base(logProvider, navigationService)
        {
            _versionService = versionService;
            _navigationService = navigationService;
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _variables = variables;
            _developerModeService = developerModeService;
            _allSchedulers = allSchedulers;

            // The URL comes from the translation key "EULAUrl", so each language can point to its
            // own page; the two commands below do the same for their keys.
            ShowEULACommand = new MvxAsyncCommand(async () =>
            {
                await Launcher.OpenAsync(new Uri(Translate("EULAUrl")));
            });

            ShowAGBCommand = new MvxAsyncCommand(async () =>
            {
                await Launcher.OpenAsync(new Uri(Translate("AGBUrl")));
            });

            ShowURPCommand = new MvxAsyncCommand(async () =>
            {
                await Launcher.OpenAsync(new Uri(Translate("URPUrl")));
            });

            ShowAboutCommand = new ReactiveAsyncCommand(() =>
            {
                return Task.CompletedTask;
            });

            TapForDevModeCommand = new ReactiveCommand();

            CanGoBack.Value = true;

            BuildVersion = new ReactiveProperty<string>(this, nameof(BuildVersion));
            StoreVersion = new ReactiveProperty<string>(this, nameof(StoreVersion));

            // Read once at construction; the two properties are not refreshed later.
            VersionInfo version = _versionService.GetCurrentVersion();
            BuildVersion.Value = version.BuildVersion;
            StoreVersion.Value = version.StoreVersion;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Each tap becomes the current time, and Scan carries a (last tap time, run length)
            // pair seeded with (MinValue, 0). Taps at 0, 400, 800 … 2400 ms give counts 1 to 7. A
            // gap over 500 ms restarts at 1. An eighth quick tap gives 8, so the toggle fires only
            // on the seventh. Another toggle needs a pause and then seven new taps.
            this.TapForDevModeCommand
                .Select(_ => _allSchedulers.TaskPoolScheduler.Now)
                .Scan(ValueTuple.Create(DateTimeOffset.MinValue, 0), (last, next) =>
                    next - last.Item1 <= MaxTimeBetweenTapsUntilDevMode
                        ? ValueTuple.Create(_allSchedulers.TaskPoolScheduler.Now, last.Item2 + 1)
                        : ValueTuple.Create(next, 1))
                .LogOnNext(null, x => $"{x.Item1} -> {x.Item2}")
                .Select(x => x.Item2)
                .Where(count => count == TapsUntilDevMode)
                .Do(_ =>
                {
                    // Flips the flag rather than setting it, so the same seven-tap burst both
                    // enters and leaves developer mode.
                    _developerModeService.IsDevModeActive.Value = !_developerModeService.IsDevModeActive.Value;


                    // The toast text is chosen from the new state: "DevModeEntered" after
                    // switching on, "DevModeExited" after switching off.
                    ShowDevModeToast(_developerModeService.IsDevModeActive.Value);
                })
                .Subscribe()
                .DependsOn(this);
        }

        private void ShowDevModeToast(bool active)
        {
            // The five-second toast is passed to DependsOn with ViewModelVisibility rather than
            // the view model itself.
            _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(Translate(active ? "DevModeEntered" : "DevModeExited"), TimeSpan.FromSeconds(5)))
                .DependsOn(this.ViewModelVisibility);
        }
    }
}
