/*
 * Exposes whether developer mode is active as a reactive boolean property.
 */
using quadaRa.Core.Common;

namespace quadaRa.Core.Services.Demo
{
    public interface IDeveloperModeService
    {
        IReactiveProperty<bool> IsDevModeActive { get; }
    }
}
