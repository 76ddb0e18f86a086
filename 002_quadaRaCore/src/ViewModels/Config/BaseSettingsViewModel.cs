/*
 * Base for settings pages. It holds the account source and the setting-availability check, and
 * decides whether a config entry should show by matching settings against the currently active
 * accounts.
 */
using System.Linq;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Config;

namespace quadaRa.Core.ViewModels.Config
{
    public abstract class BaseSettingsViewModel : BaseNavigationViewModel
    {
        protected readonly IGalreRo bcm;
        private readonly IConfigSettingAvailability _configSettingAvailability;
        protected BaseSettingsViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IGalreRo galreRo, IConfigSettingAvailability configSettingAvailability) : base(logProvider, navigationService)
        {
            bcm = galreRo;
            _configSettingAvailability = configSettingAvailability;

        }

        /// <summary>
        /// The orientation of the page, which the config pages hand to their view model.
        /// </summary>
        public ReactiveProperty<Pages.Orientation> Orientation { get; } = new ReactiveProperty<Pages.Orientation>();

        /// <summary>
        /// True when at least one given setting is available for at least one active account,
        /// trying the pairs until one matches. With no settings passed, or no active accounts, the
        /// result is false.
        /// </summary>
        public bool IsConfigItemVisible(params ConfigSetting[] containingOneOfThese)
        {
            return containingOneOfThese.Any(s =>
                bcm.ActiveAccounts.Value.Any(a => _configSettingAvailability.IsAvailable(s, a)));
        }
    }
}
