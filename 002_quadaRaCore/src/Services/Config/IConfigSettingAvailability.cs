/*
 * Declares whether a configuration setting is available for a given account.
 */
using quadaRa.Core.Services.Api;

namespace quadaRa.Core.Services.Config
{
    public interface IConfigSettingAvailability
    {
        bool IsAvailable(ConfigSetting s, IAccount forAccount);
    }
}
