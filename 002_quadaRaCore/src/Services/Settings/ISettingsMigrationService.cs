/*
 * Declares moving legacy settings into the current model: check whether migration is needed,
 * migrate into a Settings object, and clear the legacy values.
 */
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Settings
{
    public interface ISettingsMigrationService
    {
        bool IsMigrationNeeded();
        quadaRa.Core.Models.Settings.Settings Migrate();
        void ClearLegacySettings();
    }
}
