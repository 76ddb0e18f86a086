/*
 * Screen orientation choice, with None as the zero default.
 */
namespace quadaRa.Core.Models.Settings
{
    public enum ScreenOrientation
    {
        None = 0,
        Portrait,
        Landscape
    }
}
