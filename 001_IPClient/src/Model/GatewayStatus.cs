/*
 * Holds two reachability flags, one for the gateway device and one for the web service. Instances
 * are made only through FromIpClientStatusResponse, because the constructor is private. Two
 * statuses are equal when both flags match.
 */
using IPClient.Interfaces;

namespace IPClient.Model {
    public class GatewayStatus : IGatewayStatus {
        public bool WebServiceReachable { get; }
        public bool GatewayReachable { get; }

        public static GatewayStatus FromIpClientStatusResponse(IpClientStatusResponse response) {
            return new GatewayStatus(response);
        }

        private GatewayStatus(IpClientStatusResponse response) {
            // A missing Device or WebService section reads as unreachable rather than throwing.
            GatewayReachable = response.Device?.Reachable ?? false;
            WebServiceReachable = response.WebService?.Reachable ?? false;
        }

        public override bool Equals(object obj) {
            var status = obj as GatewayStatus;
            return status != null && status.GatewayReachable == GatewayReachable &&
                   status.WebServiceReachable == WebServiceReachable;
        }

        public override int GetHashCode() {
            var num1 = (WebServiceReachable ? 1 : 0) << 16 & 65280;
            var num2 = (GatewayReachable ? 1 : 0) & byte.MaxValue;
            return num1 | num2;
        }
    }
}
