// Stand-in for Plugin.Connectivity's IConnectivity: the reachability test quadaRa calls.
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        /// <summary>
        /// True when a TCP connection to host:port opens within msTimeout milliseconds.
        /// </summary>
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}
