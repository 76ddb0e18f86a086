// Stand-in for the gateway device's REST API (and the vendor cloud's demo-account call and news
// feed), served by the framework's Kestrel on 127.0.0.1, HTTP on <HttpPort> and HTTPS (the gateway's
// certificate, gateway.crt) on <HttpsPort>, under /api/v1 (a gateway) and /v1 (the demo host), with the
// JSON of the IPClient models; GET /news is the news server the app's "NewsURL" names. Credentials are checked with
// Basic: a request without them is challenged, a wrong user or password gets 401. /status,
// password reset, the demo account and the news work without credentials, as before a login.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using IPClient.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Gateway
{
    public class Rest
    {
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly Settings _settings;
        private readonly State _state;
        private readonly Push _push;
        private readonly Sip _sip;
        private readonly Ssdp _ssdp;
        private WebApplication _app;

        private class HttpError : Exception
        {
            public readonly int Status;
            public HttpError(int status, string message) : base(message) => Status = status;
        }

        /// <summary>A body that is not JSON: bytes with their content type.</summary>
        private class Raw
        {
            public byte[] Bytes;
            public string ContentType;
        }

        public Rest(Settings settings, State state, Push push, Sip sip, Ssdp ssdp)
        {
            _settings = settings;
            _state = state;
            _push = push;
            _sip = sip;
            _ssdp = ssdp;
        }

        /// <summary>
        /// Kestrel on 127.0.0.1: HTTP on HttpPort, and HTTPS on HttpsPort with the gateway's
        /// certificate. Any Host header is taken (an address typed in the app, a demo host).
        /// </summary>
        public void Start()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, ProcessLifetime>();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, _settings.HttpPort);
                if (_settings.HttpsPort > 0)
                    kestrel.Listen(IPAddress.Loopback, _settings.HttpsPort, listen => listen.UseHttps(Certificate()));
            });
            var app = _app = builder.Build();
            app.Run(Serve);
            app.StartAsync().Wait();
        }

        public void Stop() => _app?.DisposeAsync().AsTask().Wait();

        /// <summary>Leaves Ctrl+C and SIGTERM to the process: they end the whole gateway, not only the web host.</summary>
        private class ProcessLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        /// <summary>
        /// The gateway's certificate (gateway.crt and gateway.key beside the program) for 127.0.0.1, localhost and the
        /// demo and news hosts; a phone trusts it when gateway.crt is its SSL_CERT_FILE. Made with
        /// openssl req -x509 -newkey rsa:2048 -nodes -days 36500 -keyout gateway.key -out gateway.crt -subj "/CN=quadaRa gateway stand-in"
        /// -addext "subjectAltName=IP:127.0.0.1,DNS:localhost,DNS:1.devices.vendor.example,DNS:demo-gateway.example,DNS:news.vendor.example"
        /// -addext "basicConstraints=critical,CA:FALSE" -addext "extendedKeyUsage=serverAuth".
        /// </summary>
        internal static X509Certificate2 Certificate()
        {
            using var pem = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "gateway.crt"), Path.Combine(AppContext.BaseDirectory, "gateway.key"));
            return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pfx), null);
        }

        private async Task Serve(HttpContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Path.Value.TrimEnd('/');
            foreach (var prefix in new[] { "/api/v1", "/v1" })
                if (path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(prefix.Length);
                    break;
                }

            var route = $"{request.Method} {path.ToLowerInvariant()}";
            var status = 200;
            var authorization = request.Headers.Authorization.ToString();
            object result;
            try
            {
                string body;
                using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();

                var user = User(authorization);
                var anonymous = route is "GET /status" or "POST /ipclient/account/resetpassword"
                    or "POST /ipclient/demo/createaccount" or "GET /description.xml" or "GET /news";
                if (user == null && !anonymous)
                {
                    response.Headers.WWWAuthenticate = "Basic realm=\"gateway\"";
                    throw new HttpError(401, authorization.Length == 0 ? "credentials required" : "wrong user or password");
                }

                if (_settings.Offline.Split(',', StringSplitOptions.RemoveEmptyEntries).Any(p => path.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                    throw new HttpError(503, "the service is offline");
                result = Route(route, path, request.Method, request.Host.Host, HttpUtility.ParseQueryString(request.QueryString.Value ?? ""), body, user);
            }
            catch (HttpError e)
            {
                status = e.Status;
                result = new { message = e.Message };
            }
            catch (Exception e)
            {
                status = 400;
                result = new { message = e.Message };
            }

            response.StatusCode = status;
            var raw = result as Raw ?? (result == null
                ? new Raw { Bytes = Array.Empty<byte>(), ContentType = "application/json" }
                : new Raw { Bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, Json)), ContentType = "application/json" });
            response.ContentType = raw.ContentType;
            response.ContentLength = raw.Bytes.Length;
            await response.Body.WriteAsync(raw.Bytes);
            if ((request.Method != "GET" || status >= 400) && !(status == 401 && authorization.Length == 0))
                Program.Log($"REST {request.Method} {request.Path}{request.QueryString} -> {status}");
        }

        /// <summary>The user of a valid Basic Authorization header, else null.</summary>
        private string User(string header)
        {
            if ( !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
                return pair.Length == 2 && _settings.CheckUser(pair[0], pair[1]) ? pair[0] : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static T Body<T>(string body) =>
            JsonConvert.DeserializeObject<T>(body, Json) ?? throw new HttpError(400, "a JSON body is required");

        private object Route(string route, string path, string method, string host, NameValueCollection query, string body, string user)
        {
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

            switch (route)
            {
                case "GET /description.xml":
                    return new Raw { Bytes = Encoding.UTF8.GetBytes(_ssdp.Description()), ContentType = "text/xml" };

                case "GET /status":
                    // Every status answer carries the same fixed external address, MAC address and
                    // unit id, whichever gateway address was used. Demo mode is not stored
                    // anywhere: it is true only when the Host header starts with "demo".
                    return new StatusResponse
                    {
                        DeviceId = _settings.DeviceId,
                        DeviceName = _settings.DeviceName,
                        DeviceType = _settings.DeviceType,
                        SoftwareVersion = _settings.SoftwareVersion,
                        ExternalAddress = "127.0.0.1",
                        MacAddress = "02:00:00:00:00:01",
                        UnitId = "1",
                        DemoMode = host.StartsWith("demo", StringComparison.OrdinalIgnoreCase)
                    };

                case "GET /ipclient/feature":
                {
                    var features = new FeatureResponse();
                    foreach (var name in _settings.Features.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                        typeof(FeatureResponse).GetProperty(name)?.SetValue(features, true);
                    return features;
                }

                case "GET /ipclient/status":
                    // Both reachability flags are fixed to true, so this call never reports the
                    // device or the web service as unreachable. A service listed in Offline still
                    // answers 503 on its own paths.
                    return new IpClientStatusResponse
                    {
                        Device = new IpClientStatusResponseReachability { Reachable = true },
                        WebService = new IpClientStatusResponseReachability { Reachable = true }
                    };

                case "GET /ipclient/doorstation":
                    lock (_state.Lock)
                    {
                        var stations = new DoorstationResponse();
                        stations.AddRange(_state.Cameras.Select(c => new DoorstationResponseInner { Name = c.Name, Address = c.Id }));
                        return stations;
                    }

                case "GET /ipclient/calllog":
                    lock (_state.Lock)
                    {
                        var size = int.TryParse(query["pageSize"], out var s) && s > 0 ? s : int.MaxValue;
                        var page = int.TryParse(query["page"], out var p) && p > 0 ? p : 0;
                        var log = new CallLogResponse();
                        log.AddRange(_state.CallLog.Skip((int)Math.Min(int.MaxValue, (long)page * size)).Take(size));
                        return log;
                    }

                case "DELETE /ipclient/calllog":
                {
                    var id = Body<CallLogDeleteRequest>(body).Id;
                    lock (_state.Lock)
                        if (_state.CallLog.RemoveAll(c => c.Id == id) == 0)
                            throw new HttpError(404, $"no call {id}");
                    foreach (var file in Directory.GetFiles(_settings.DataDir, $"call-{id}*"))
                        File.Delete(file);
                    Program.Log($"call {id} deleted");
                    _push.SendStatus();
                    return null;
                }

                case "POST /ipclient/calllog":
                {
                    var update = Body<CallLogUpdateRequest>(body);
                    lock (_state.Lock)
                    {
                        var entry = _state.CallLog.FirstOrDefault(c => c.Id == update.Id) ?? throw new HttpError(404, $"no call {update.Id}");
                        entry.Status = CallLogResponseInner.StatusEnum.VIEWED;
                    }
                    Program.Log($"call {update.Id} marked viewed");
                    _push.SendStatus();
                    return null;
                }

                case "GET /ipclient/camera":
                    return _state.Cameras;

                case "POST /ipclient/camera/activate":
                {
                    var id = Body<ActivateCameraRequest>(body).Id;
                    lock (_state.Lock)
                    {
                        if (_state.Cameras.All(c => c.Id != id))
                            throw new HttpError(404, $"no camera {id}");
                        _state.ActiveCameraId = id;
                    }
                    _sip.ActivateCamera(id);
                    Program.Log($"camera {id} activated");
                    return null;
                }

                case "GET /ipclient/trigger":
                    return _state.Triggers;

                case "POST /ipclient/trigger":
                {
                    var trigger = Body<TriggerRequest>(body);
                    lock (_state.Lock)
                    {
                        var known = _state.Triggers.FirstOrDefault(t => t.Id == trigger.Id) ?? throw new HttpError(404, $"no trigger {trigger.Id}");
                        if (known.Type == IpClientTriggerResponseInner.TypeEnum.Boolean)
                            known.Value = trigger.Value ?? !(known.Value ?? false);
                        Program.Log(known.Id switch
                        {
                            "Open" => $">>> DOOR OPENER triggered by {user}",
                            "LightKey" => $">>> LIGHT switched by {user}",
                            _ => $">>> TRIGGER {known.Name} ({known.Id}) by {user}" + (known.Value.HasValue ? $", now {known.Value}" : "")
                        });
                    }
                    return null;
                }

                case "GET /ipclient/picture":
                {
                    var name = query["name"];
                    if (string.IsNullOrEmpty(name))
                    {
                        string camera;
                        lock (_state.Lock) camera = _state.Cameras.First(c => c.Id == _state.ActiveCameraId).Name;
                        return new Raw { Bytes = Media.Picture(camera, DateTime.Now, 0), ContentType = "image/jpeg" };
                    }
                    return ServeFile(name);
                }

                case "POST /ipclient/earlymedia":
                {
                    var early = Body<EarlyMediaRequest>(body);
                    var sdp = _sip.EarlyMedia(early.Ip, early.Port ?? 0) ?? throw new HttpError(409, "no door call is ringing, or the address is not 127.0.0.1");
                    return new Raw { Bytes = Encoding.UTF8.GetBytes(sdp), ContentType = "application/sdp" };
                }

                case "POST /ipclient/demo/requestcall":
                {
                    var delay = Math.Max(0, Body<RequestCallRequest>(body).Delay ?? 0);
                    Program.Log($"demo: {user} asked for a test call in {delay} s");
                    Task.Delay(TimeSpan.FromSeconds(delay)).ContinueWith(_ => _sip.Ring(null, user));
                    return new SuccessResponse { Success = true };
                }

                case "POST /ipclient/demo/createaccount":
                {
                    var guid = Body<CreateAccountRequest>(body).Guid ?? Guid.NewGuid().ToString();
                    var account = new CreateAccountResponse
                    {
                        UserName = $"{_settings.DemoUser}-{guid.Replace("-", "").Substring(0, Math.Min(8, guid.Replace("-", "").Length))}",
                        Password = Guid.NewGuid().ToString("N").Substring(0, 12)
                    };
                    _settings.UserPasswords[account.UserName] = account.Password;
                    Program.Log($"demo: account {account.UserName} created");
                    return account;
                }

                case "GET /ipclient/log":
                    return new Raw { Bytes = Program.LogBytes(), ContentType = "text/plain" };

                case "GET /ipclient/message":
                    return _state.Messages;

                case "GET /news":
                    lock (_state.Lock) return _state.News.ToList();

                case "POST /ipclient/notificationinfo":
                {
                    var info = Body<NotificationInfoRequest>(body);
                    lock (_state.Lock) _state.NotificationInfos[user] = info;
                    Program.Log($"push token of {user}: {info.DeviceKey} ({info.NotificationProvider}, floor bell {info.FloorBellSound})");
                    return null;
                }

                case "GET /ipclient/notificationstatus":
                    lock (_state.Lock)
                    {
                        _state.NotificationInfos.TryGetValue(user, out var info);
                        return new NotificationStatusReponse
                        {
                            DeviceKey = info?.DeviceKey, DeviceKeyVoip = info?.DeviceKeyVoip,
                            FloorBellSound = info?.FloorBellSound, NotificationProvider = info?.NotificationProvider
                        };
                    }

                case "POST /ipclient/notificationreceived":
                    Program.Log($"push of call {Body<NotificationReceivedRequest>(body).CallGuid} reached {user}");
                    return null;

                case "POST /ipclient/account/resetpassword":
                {
                    // No mail is sent and no user is looked up. Any address containing '@' gets
                    // success and a log line claiming a mail went out. A missing address, or one
                    // without '@', gets the "unknown e-mail address" error.
                    var email = query["eMail"] ?? HttpUtility.ParseQueryString(body)["eMail"];
                    var ok = email != null && email.Contains('@');
                    Program.Log(ok ? $"password reset mail sent to {email}" : $"password reset refused for '{email}'");
                    return new SuccessResponse { Success = ok, ErrorMessage = ok ? null : "unknown e-mail address" };
                }

                case "GET /iot/compartments":
                    lock (_state.Lock)
                        return new IotResponse { MqttPort = _settings.MqttPort.ToString(), Compartments = _state.Compartments };

                case "GET /postbox/shippingproviders":
                    return _state.ShippingProviders;

                case "GET /postbox/users/current/deliverer":
                    return _state.Deliverers;

                case "POST /postbox/users/current/deliverer":
                {
                    var add = Body<AddDelivererRequest>(body);
                    var deliverer = _state.AddDeliverer(add.ShippingProviderId, add.Name);
                    Program.Log($"deliverer {deliverer.Id} ({deliverer.Name}) added, PIN {deliverer.DeliveryPin}");
                    return deliverer;
                }

                case "GET /postbox/users/current/shipment":
                    return _state.Shipments;

                case "POST /postbox/users/current/shipmenttest":
                {
                    var test = Body<TestDeliverShipmentRequest>(body);
                    return Deliver(test.DelivererId, test.BoxSize);
                }
            }

            // the operations with an id in the path
            if (segments.Length >= 5 && segments[0] == "postbox" && int.TryParse(segments[4], out var itemId))
            {
                if (segments[3].Equals("deliverer", StringComparison.OrdinalIgnoreCase))
                {
                    Deliverer deliverer;
                    lock (_state.Lock)
                        deliverer = _state.Deliverers.FirstOrDefault(d => d.Id == itemId) ?? throw new HttpError(404, $"no deliverer {itemId}");
                    switch (method, segments.Length > 5 ? segments[5].ToLowerInvariant() : null)
                    {
                        case ("PUT", null):
                            var payload = Body<Deliverer>(body);
                            lock (_state.Lock)
                            {
                                deliverer.Name = payload.Name ?? deliverer.Name;
                                deliverer.ShippingProviderId = payload.ShippingProviderId ?? deliverer.ShippingProviderId;
                                deliverer.DeliveryPinTransmitted = payload.DeliveryPinTransmitted ?? deliverer.DeliveryPinTransmitted;
                            }
                            Program.Log($"deliverer {itemId} edited: {deliverer.Name}");
                            return deliverer;
                        case ("DELETE", null):
                            lock (_state.Lock) _state.Deliverers.Remove(deliverer);
                            Program.Log($"deliverer {itemId} deleted");
                            return null;
                        case ("POST", "deliverypin"):
                            lock (_state.Lock)
                            {
                                deliverer.DeliveryPin = _state.NewPin();
                                deliverer.DeliveryPinTransmitted = false;
                            }
                            Program.Log($"deliverer {itemId} has a new PIN {deliverer.DeliveryPin}");
                            return deliverer;
                    }
                }
                else if (segments[3].Equals("shipmentTest", StringComparison.OrdinalIgnoreCase) && method == "PUT"
                         && segments.Length == 6 && segments[5].Equals("removed", StringComparison.OrdinalIgnoreCase))
                {
                    Shipment shipment;
                    lock (_state.Lock)
                    {
                        shipment = _state.Shipments.FirstOrDefault(x => x.Id == itemId) ?? throw new HttpError(404, $"no shipment {itemId}");
                        shipment.Status = Shipment.StatusEnum.Open;
                        shipment.RemovalTime = DateTime.Now;
                    }
                    Program.Log($"shipment {itemId} taken out of the box");
                    _push.Send("SHIPMENT", new Dictionary<string, string> { ["status"] = "removed" });
                    _push.SendStatus();
                    return shipment;
                }
            }

            if (segments.Length == 2 && segments[0] == "files" && method == "GET")
                return ServeFile(segments[1]);

            throw new HttpError(404, $"no operation {route}");
        }

        /// <summary>A parcel put into the box; the console's `deliver` goes the same way.</summary>
        public Shipment Deliver(int? delivererId, Shipment.BoxSizeEnum? boxSize)
        {
            var shipment = _state.Deliver(delivererId, boxSize);
            Program.Log($"shipment {shipment.Id} delivered ({shipment.BoxSize}), removal PIN {shipment.RemovalPin}");
            _push.Send("SHIPMENT", new Dictionary<string, string> { ["status"] = "delivered" });
            _push.SendStatus();
            return shipment;
        }

        private Raw ServeFile(string name)
        {
            var file = Path.Combine(_settings.DataDir, Path.GetFileName(name));
            if (!System.IO.File.Exists(file))
                throw new HttpError(404, $"no file {name}");
            var type = Path.GetExtension(file) switch { ".jpg" => "image/jpeg", ".wav" => "audio/wav", _ => "application/octet-stream" };
            return new Raw { Bytes = System.IO.File.ReadAllBytes(file), ContentType = type };
        }
    }
}
