/*
 * Reachability of the web service and of the gateway, held as two separate flags.
 */
namespace IPClient.Interfaces
{
    public interface IGatewayStatus
    {
        bool WebServiceReachable { get; }
        bool GatewayReachable { get; }
    }
}
