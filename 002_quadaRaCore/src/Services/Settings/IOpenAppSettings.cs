/*
 * Declares a single call that opens the app's settings.
 */
namespace quadaRa.Core.Services.Settings
{
    public interface IOpenAppSettings
    {
        void Open();
    }
}
