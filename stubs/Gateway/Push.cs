// Stand-in for the push cloud between the gateway device and the phone (Firebase Cloud Messaging).
// Delivery over loopback: an HTTP POST to http://127.0.0.1:<port>/push with the JSON body
// {"to": "<token>", "data": {"meltenex": "<the payload dictionary as a JSON string>"}}, the data
// dictionary that the phone's messaging service reads. The port is the number after the token's
// last ':' (a token "phone-1:8091" goes to port 8091), else the PushPort setting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Gateway
{
    public class Push
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private readonly Settings _settings;
        private readonly State _state;

        public Push(Settings settings, State state)
        {
            _settings = settings;
            _state = state;
        }

        /// <summary>Sends the payload, with the gateway's own keys added, to every token posted in notification info.</summary>
        public void Send(string cause, Dictionary<string, string> values = null)
        {
            var payload = new Dictionary<string, string>(values ?? new Dictionary<string, string>())
            {
                ["cause"] = cause,
                ["gateway"] = _settings.DeviceName,
                ["device-id"] = _settings.DeviceId
            };

            List<string> tokens;
            lock (_state.Lock)
                tokens = _state.NotificationInfos.Values.Select(i => i.DeviceKey).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();

            if (tokens.Count == 0)
                Program.Log($"push {cause}: no token posted yet, nothing sent");

            foreach (var token in tokens)
                _ = Deliver(token, payload);
        }

        public void SendStatus() => Send("STATUS_UPDATE", new Dictionary<string, string>
        {
            ["unviewedCallLogEntries"] = _state.UnviewedCalls.ToString(),
            ["deliveredShipments"] = _state.DeliveredShipments.ToString()
        });

        private async Task Deliver(string token, Dictionary<string, string> payload)
        {
            var colon = token.LastIndexOf(':');
            var port = colon >= 0 && int.TryParse(token.Substring(colon + 1), out var p) ? p : _settings.PushPort;
            var body = JsonConvert.SerializeObject(new
            {
                to = token,
                data = new Dictionary<string, string> { ["meltenex"] = JsonConvert.SerializeObject(payload) }
            });
            try
            {
                var response = await Http.PostAsync($"http://127.0.0.1:{port}/push",
                    new StringContent(body, Encoding.UTF8, "application/json"));
                Program.Log($"push {payload["cause"]} to {token}: {(int)response.StatusCode}");
            }
            catch (Exception e)
            {
                Program.Log($"push {payload["cause"]} to {token} not delivered: {e.Message}");
            }
        }
    }
}
