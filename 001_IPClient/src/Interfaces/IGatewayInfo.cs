/*
 * Read-only identity and addressing data of a gateway device, including whether it runs in demo
 * mode.
 */
namespace IPClient.Interfaces
{
    public interface IGatewayInfo
    {
        string ExternalAddress { get; }
        string DeviceId { get; }
        string DeviceName { get; }
        string DeviceType { get; }
        string SoftwareVersion { get; }
        string MacAddress { get; }
        string UnitId { get; }
        bool DemoMode { get; }
    }
}
