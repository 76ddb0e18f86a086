/*
 * Probes a SIP registrar over TCP, optionally with TLS, and reports a ConnectionState. It connects
 * within a timeout and sends a REGISTER with Expires 0 and no Contact. It answers a digest
 * challenge once with the given credentials and maps the final response to a state. A failed
 * connect gives Unreachable; a closed stream, a later exception or an unmapped status gives
 * Unknown.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LanteVio.Protocols.SIP
{
    public static class SIPUtils
    {
        public enum ConnectionState
        {
            Unknown = 0,
            Unreachable = 1,
            Success = 2,
            Unauthorized = 3,
            InUseBySelf = 4,
            InUseByOthers = 5
        }
        /// <summary>
        /// timeout is in milliseconds; it bounds the connect and is also set as the socket's send
        /// and receive timeout.
        /// </summary>
        public static async Task<ConnectionState> CheckConnectionAsync(string hostname, int port, string userName, string password, string uniqueId = null, int timeout = 10000, bool ssl = false)
        {
            var client = new TcpClient();
            client.SendTimeout = timeout;
            client.ReceiveTimeout = timeout;

            try
            {
                var cts = new System.Threading.CancellationTokenSource();
                var task = System.Threading.Tasks.Task.Run(async () =>
                {
                    await client.ConnectAsync(hostname, port);
                }, cts.Token);

                // The connect races a delay of timeout milliseconds, and if the delay finishes
                // first the probe returns Unreachable.
                if (await Task.WhenAny(task, Task.Delay(timeout, cts.Token)) != task)
                {
                    cts.Cancel();
                    return ConnectionState.Unreachable;
                }
                // Once the connect has won, cancelling ends the pending delay.
                cts.Cancel();
                // Awaiting the finished connect rethrows any connect failure, which the catch
                // turns into Unreachable.
                await task;
            }
            catch
            {
                return ConnectionState.Unreachable;
            }

            try
            {
                using (client)
                {
                    System.IO.Stream stream = client.GetStream();
                    if (ssl)
                    {
                        var sslStream = new SslStream(stream, false);
                        // The server certificate is checked against hostname; a failed handshake
                        // throws and ends as Unknown.
                        sslStream.AuthenticateAsClient(hostname);
                        stream = sslStream;
                    }
                    var reader = new SIPStreamReader(stream);
                    // The read is started before the request goes out and awaited after the
                    // request has been flushed.
                    var readerTask = reader.ReadMessageAsync();
                    var writer = new SIPStreamWriter(stream);

                    // The builder gets the escaped user name, while the digest below uses the raw
                    // one.
                    var requestBuilder = new SIPRequestBuilder(SIPUserName.EscapeUserName(userName), hostname, uniqueId);

                    var localEndPoint = (IPEndPoint)client.Client.LocalEndPoint;
                    requestBuilder.LocalEndPoint = localEndPoint;


                    var request = requestBuilder.BuildRequest(SIPMessage.SIPCommand.Register, requestBuilder.Generator.CreateCallID());
                    request.Expires = "0";
                    request.CSeq = "1 " + SIPMessage.SIPCommandToString(SIPMessage.SIPCommand.Register);
                    request.Contact = null;

                    await writer.WriteMessageAsync(request);
                    await writer.FlushAsync();

                    var response = await readerTask;

                    if (response == null)
                        return ConnectionState.Unknown;

                    if (response.WWWAuthenticate != null)
                    {
                        // The Authorization answers the server's challenge for this request's URI
                        // and method. The Call-ID is taken from the response, and Via gets a fresh
                        // branch.
                        request.Authorization = response.WWWAuthenticate.Authentificate(userName, password, request.Uri, SIPMessage.SIPCommandToString(request.Command));
                        request.CallID = response.CallID;
                        request.Via = new List<string> { string.Format("SIP/2.0/TCP {0}:{1};branch={2}", localEndPoint.Address, localEndPoint.Port, requestBuilder.Generator.CreateBranch()) };
                        request.ContentLength = 0;

                        await writer.WriteMessageAsync(request);
                        await writer.FlushAsync();

                        response = await reader.ReadMessageAsync();

                        if (response == null)
                            return ConnectionState.Unknown;
                    }

                    // A 401 or 407 here, after any retry, means the credentials were refused.
                    if (response.Status == SIPStatus.Unauthorized || response.Status == SIPStatus.ProxyAuthenticationRequired)
                        return ConnectionState.Unauthorized;
                    else if (response.Status == SIPStatus.Ok)
                    {
                        // Without a uniqueId, or with no Contact in the answer, there is nothing
                        // to compare, so plain success is reported.
                        if (uniqueId == null || response.Contact == null)
                            return ConnectionState.Success;

                        var sipAddress = SIPAddress.ParseSingle(response.Contact);
                        string otherGuid;
                        // A guid parameter on the returned contact that differs from uniqueId
                        // means another client holds the registration; a matching or absent guid
                        // counts as this client's own.
                        if (sipAddress.HostAppendixItems.TryGetValue("guid", out otherGuid) && otherGuid != uniqueId)
                            return ConnectionState.InUseByOthers;
                        else
                            return ConnectionState.InUseBySelf;
                    }
                }
            }
            catch 
            {
                return ConnectionState.Unknown;
            }
            return ConnectionState.Unknown;
        }
    }
}
