/*
 * Defines exceptions for MQTT client failures: one for authentication that carries a message, one
 * for topic failures that carries the topic names, and one for publish failures with an optional
 * reason.
 */
#nullable enable

using System;

namespace quadaRa.Core.Services.MqttClient.Exceptions
{
    public class MQTTAuthenticationException : Exception
    {
        public MQTTAuthenticationException(string info) : base(info)
        {
        }
    }
    public class MQTTTopicException : Exception
    {
        public string[] Topics { get; set; } = default!;
    }

    public class MQTTPublishException : Exception
    {
        public string? Reason { get; set; }
    }
}
