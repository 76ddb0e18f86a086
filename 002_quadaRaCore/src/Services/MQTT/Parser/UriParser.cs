using System;
using MQTTnet;
using quadaRa.Core.Services.MQTT.Models;

namespace quadaRa.Core.Services.MQTT.Parser
{
    public class UriParser : IUriParser
    {
        public ClientOptions Parse(string uri)
        {
            if (!uri.StartsWith("mqtt://") && !uri.StartsWith("mqtts://"))
            {
                uri = $"mqtt://{uri}";
            }

            var mqttUri = new Uri(uri);

            var options = new ClientOptions
            {
                Port = mqttUri.Port == -1 ? (mqttUri.Scheme == "mqtts" ? 8883 : 1883) : mqttUri.Port,
                Server = mqttUri.Host,
                UserName = null,
                Password = null
            };

            return options;
        }
    }
}
