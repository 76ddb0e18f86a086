// Stand-in for Plugin.Connectivity's CrossConnectivity: the shared IConnectivity, which tests
// reachability with a real TCP connection.
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (string.IsNullOrWhiteSpace(host))
                return false;

            using var timeout = new CancellationTokenSource(msTimeout);
            using var client = new TcpClient();
            try
            {
                await client.ConnectAsync(host, port, timeout.Token);
                return client.Connected;
            }
            catch (Exception e) when (e is SocketException || e is OperationCanceledException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}
