/*
 * Tests the generated DefaultApi client against an in-process HttpListener that records each
 * request and answers with a status and body the test picks. Each test builds a Server around a
 * handler, points a client made by Api at its URL, then checks both the parsed models and the
 * method, path, query or body the handler captured. The cases cover query parameters, JSON bodies
 * of POST, PUT and DELETE, error statuses and timeouts turned into ApiException, and credentials
 * sent to a Basic challenge.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IPClient.Api;
using IPClient.Client;
using IPClient.Model;
using RestSharp.Authenticators;
using Xunit;

namespace quadaRa.Tests.IPClient
{
    public class DefaultApiTests
    {
        /// <summary>A gateway on 127.0.0.1 that answers each request with handler(request, body).</summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public string Url { get; }

            public Server(Func<HttpListenerContext, string, (int status, string body)> handler, bool basicAuth = false)
            {
                // FreeTcpPort hands out each port once per process, so servers of tests running
                // side by side get different prefixes.
                Url = $"http://127.0.0.1:{Jobs.JobGateway.FreeTcpPort()}/";
                _listener.Prefixes.Add(Url);
                // With Basic set, the listener itself answers a request without credentials with a
                // 401 challenge, and ctx.User carries the name and password the handler sees.
                if (basicAuth) _listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                _listener.Start();
                // Requests are served one after another on the task pool, so a handler that sleeps
                // holds back the next request; closing the listener in Dispose makes
                // GetContextAsync fail and ends the loop.
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        var ctx = await _listener.GetContextAsync();
                        var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        var (status, answer) = handler(ctx, body);
                        ctx.Response.StatusCode = status;
                        var bytes = Encoding.UTF8.GetBytes(answer);
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }

        private static DefaultApi Api(string basePath, string user = "", string pwd = "", int timeout = 4000)
        {
            // As 002 Services/Api/Api.cs sets up each client.
            var api = new DefaultApi(basePath);
            // Timeout is in milliseconds; the timeout test passes 300 so that a handler waiting
            // 1000 ms runs past it.
            api.Configuration = new Configuration { BasePath = basePath, Timeout = timeout };
            // The credentials go to whatever scheme the server asks for; the last test shows a
            // Basic challenge being answered.
            api.Configuration.ApiClient.RestClient.Authenticator = new NtlmAuthenticator(new NetworkCredential(user, pwd));
            return api;
        }

        [Fact]
        public async Task Get_ParsesTheModel_AndSendsTheQuery()
        {
            string seen = null;
            using var server = new Server((ctx, _) =>
            {
                seen = ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery;
                return seen.StartsWith("GET /api/v1/status")
                    ? (200, "{\"deviceName\":\"Door\",\"softwareVersion\":\"1.9.2\",\"demoMode\":true}")
                    : (200, "[{\"id\":3,\"dateTime\":\"2026-01-02T03:04:05\",\"status\":\"VIEWED\",\"mediaPath\":\"/m/3.mp4\"}]");
            });
            var api = Api(server.Url + "api/v1");

            var status = await api.StatusGetAsync();
            Assert.Equal(("Door", "1.9.2", true), (status.DeviceName, status.SoftwareVersion, status.DemoMode));

            var calls = await api.IpclientCallLogGetAsync(10, 2);
            // seen keeps only the latest request, so this checks the call-log request, with
            // pageSize before page.
            Assert.Equal("GET /api/v1/ipclient/callLog?pageSize=10&page=2", seen);
            var call = EscapedCall.FromCallLogResponseInner(Assert.Single(calls));
            // "VIEWED" maps to Viewed, and a dateTime with no offset becomes a plain DateTime.
            Assert.Equal((3, global::IPClient.Interfaces.EscapedCallState.Viewed, new DateTime(2026, 1, 2, 3, 4, 5)), (call.ID, call.State, call.Date));
        }

        [Fact]
        public async Task Post_Put_Delete_SendTheirJsonBody()
        {
            var seen = "";
            using var server = new Server((ctx, body) =>
            {
                // Lines accumulate in arrival order, so the assertion below also checks that the
                // three calls went out in sequence.
                seen += ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + body + "\n";
                return (200, "{\"id\":7,\"name\":\"Paul\",\"deliveryPin\":\"1234\"}");
            });
            var api = Api(server.Url);

            await api.IpclientTriggerPostAsync(new TriggerRequest("Open", true));
            var deliverer = await api.UsersCurrentDelivererDelivererIdPutAsync(7, new Deliverer { Id = 7, Name = "Paul" });
            await api.IpclientCallLogDeleteAsync(new CallLogDeleteRequest(3));

            // Name and id are serialized, but the unset deliveryPin is not; the pin in the answer
            // is still read back below.
            Assert.Equal("POST /ipclient/trigger {\"id\":\"Open\",\"value\":true}\n" +
                         "PUT /postbox/users/current/deliverer/7 {\"id\":7,\"name\":\"Paul\"}\n" +
                         "DELETE /ipclient/callLog {\"id\":3}\n", seen);
            Assert.Equal("1234", deliverer.DeliveryPin);
        }

        [Fact]
        public async Task ErrorAnswer_OrTimeout_BecomesApiException()
        {
            using var server = new Server((ctx, _) =>
            {
                // Only the log path is delayed, by 1000 ms against the client's 300 ms; every
                // other path gets 500 at once.
                if (ctx.Request.Url.AbsolutePath == "/ipclient/log") Task.Delay(1000).Wait();
                return (500, "broken");
            });
            var api = Api(server.Url, timeout: 300);

            var error = await Assert.ThrowsAsync<ApiException>(() => api.IpclientFeatureGetAsync());
            Assert.Equal((500, "broken"), (error.ErrorCode, error.ErrorContent));

            // 002's CancellationErrorExtensions reads the transport error from the message.
            var timeout = await Assert.ThrowsAsync<ApiException>(() => api.IpclientLogGetAsync());
            // A timeout carries no HTTP status, so ErrorCode stays 0 and only the message tells
            // what happened.
            Assert.Equal(0, timeout.ErrorCode);
            Assert.Contains(" timed", timeout.Message);
        }

        [Fact]
        public async Task Credentials_AnswerTheBasicChallenge_AlsoForAbsoluteUrls()
        {
            // The cast holds because the listener uses Basic; a wrong password gets 401 and an
            // empty body.
            using var server = new Server((ctx, _) =>
                ((HttpListenerBasicIdentity) ctx.User.Identity).Password == "secret"
                    ? (200, ctx.Request.Url.AbsolutePath)
                    : (401, ""), basicAuth: true);

            var api = Api(server.Url + "api/v1", "user", "secret");
            // The absolute URL skips the api/v1 base path, and the echoed path shows which one was
            // requested.
            using var stream = await api.GetDataFromPathGetAsync(server.Url + "intercom/pic.jpg");
            Assert.Equal("/intercom/pic.jpg", new StreamReader(stream).ReadToEnd());

            var error = await Assert.ThrowsAsync<ApiException>(() => Api(server.Url, "user", "wrong").StatusGetAsync());
            Assert.Equal(401, error.ErrorCode);
        }
    }
}
