/*
 * Holds a mutable snapshot of a gateway device's identity and software details. FromStatusResponse
 * copies each field of a StatusResponse one to one.
 */
using IPClient.Interfaces;

namespace IPClient.Model {
    public class GatewayInfo : IGatewayInfo {
        public string ExternalAddress { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string SoftwareVersion { get; set; }
        public string MacAddress { get; set; }
        public string UnitId { get; set; }
        public bool DemoMode { get; set; }

        /// <summary>
        /// A null status throws NullReferenceException on the first property read.
        /// </summary>
        public static GatewayInfo FromStatusResponse(StatusResponse status) {
            return new GatewayInfo {
                ExternalAddress = status.ExternalAddress,
                DeviceId = status.DeviceId,
                DeviceName = status.DeviceName,
                DeviceType = status.DeviceType,
                SoftwareVersion = status.SoftwareVersion,
                MacAddress = status.MacAddress,
                UnitId = status.UnitId,
                DemoMode = status.DemoMode ?? false
            };
        }
    }
}
