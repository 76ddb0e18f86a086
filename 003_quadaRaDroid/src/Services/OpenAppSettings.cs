/*
 * Android implementation of IOpenAppSettings whose Open method returns without doing anything.
 */
using quadaRa.Core.Services.Settings;

namespace quadaRa.Droid.Services
{
    public class OpenAppSettings : IOpenAppSettings
    {
        public void Open()
        {
        }
    }
}
