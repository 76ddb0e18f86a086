/*
 * Declares vibrating the device with an alert or a success pattern, using success when none is
 * given.
 */
namespace quadaRa.Core.Services
{
    public enum VibrationType
    {
        Alert,
        Success
    }
    public interface IVibrationService
    {
        void Vibrate(VibrationType vibrationType = VibrationType.Success);
    }
}
