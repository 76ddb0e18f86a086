/*
 * Extends orientation detection with setting and reading the orientation by hand.
 */
namespace quadaRa.Core.Services
{
    public interface IManualOrientationDetectionService : IOrientationDetectionService
    {
        void SetOrientation(UIType orientation);
        UIType GetOrientation();
    }
}
