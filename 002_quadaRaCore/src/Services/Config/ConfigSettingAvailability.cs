/*
 * Decides whether a setting can be offered for an account: a null account never qualifies, a
 * non-empty platform list must contain the running platform, and every required feature must be
 * among the account's features.
 */
using System;
using System.Linq;
using quadaRa.Core.Services.Api;
using Xamarin.Forms;

namespace quadaRa.Core.Services.Config
{
    public class ConfigSettingAvailability : IConfigSettingAvailability
    {
        public bool IsAvailable(ConfigSetting s, IAccount forAccount)
        {
            if (forAccount == null)
            {
                return false;
            }
            var requiredPlatforms = s.GetRequiredPlatforms();
            if (requiredPlatforms.Length > 0 && !requiredPlatforms.Contains(Device.RuntimePlatform))
            {
                return false;
            }

            var requiredFeatures = s.GetRequiredFeatures();
            // With no required features, All returns true even when Features is null; with any
            // required feature, a null Features list returns false.
            return requiredFeatures.All(feature => forAccount.Features?.Contains(feature) ?? false);
        }
    }
}
