// Stand-in for the gateway device's smart-home broker: an MQTTnet broker on 127.0.0.1 that takes
// the configured users, holds the value of each component that /iot/compartments lists (retained on
// "<topic path>/event"), and applies a command the app publishes on "<topic path>/command" by
// changing the value and publishing it back. The console's `set` changes a value the same way.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Gateway
{
    public class Mqtt
    {
        private const string GatewayClientId = "gateway";
        private readonly Settings _settings;
        private readonly State _state;
        private MqttServer _server;

        public Mqtt(Settings settings, State state)
        {
            _settings = settings;
            _state = state;
        }

        public async Task Start()
        {
            var factory = new MqttServerFactory();
            var options = factory.CreateServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(_settings.MqttPort)
                .Build();
            _server = factory.CreateMqttServer(options);

            _server.ValidatingConnectionAsync += e =>
            {
                if (!_settings.CheckUser(e.UserName, e.Password))
                {
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                    Program.Log($"MQTT: refused {e.ClientId} ({e.UserName})");
                }
                else
                    Program.Log($"MQTT: {e.ClientId} connected as {e.UserName}");
                return Task.CompletedTask;
            };

            _server.InterceptingPublishAsync += e =>
            {
                var topic = e.ApplicationMessage.Topic;
                if (e.ClientId != GatewayClientId && topic.EndsWith("/command", StringComparison.Ordinal))
                {
                    var path = topic.Substring(0, topic.Length - "/command".Length);
                    var value = e.ApplicationMessage.ConvertPayloadToString();
                    Program.Log($"MQTT: command {value} for {path} from {e.ClientId}");
                    // the device keeps the state, retained on the event topic; a stale retained command would contradict it
                    e.ApplicationMessage.Retain = false;
                    _ = Set(path, value);
                }
                return Task.CompletedTask;
            };

            await _server.StartAsync();
            foreach (var pair in _state.Components.ToList())
                await Publish(pair.Key, pair.Value);
        }

        public void Stop()
        {
            _server?.StopAsync().Wait();
            _server?.Dispose();
        }

        /// <summary>Changes a component's value and publishes it; false for a topic path no compartment lists.</summary>
        public async Task<bool> Set(string path, string value)
        {
            path = path.Trim('/');
            if (path.EndsWith("/command", StringComparison.Ordinal) || path.EndsWith("/event", StringComparison.Ordinal))
                path = path.Substring(0, path.LastIndexOf('/'));
            lock (_state.Lock)
            {
                if (!_state.Components.ContainsKey(path))
                    return false;
                _state.Components[path] = value;
            }
            Program.Log($"MQTT: {path} = {value}");
            await Publish(path, value);
            return true;
        }

        private Task Publish(string path, string value)
        {
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(path + "/event")
                .WithPayload(Encoding.UTF8.GetBytes(value))
                .WithRetainFlag()
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            return _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = GatewayClientId });
        }
    }
}
