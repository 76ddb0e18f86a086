/*
 * Internal contract for a command's display label and icon, both settable.
 */
namespace quadaRa.Core.Common
{
    internal interface IExtraCommandUi
    {
        string Label { get; set; }
        string Icon { get; set; }
    }
}
