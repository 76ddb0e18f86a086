/*
 * Converts between the app's MQTT models and MQTTnet's types: QoS enums in both directions,
 * application messages in both directions, and topic strings into subscription filters.
 */
using quadaRa.Core.Services.MQTT.Models;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;
using System.Collections.Generic;
using System.Linq;
using MQTTnet.Packets;
using System.Buffers;
using quadaRa.Core.Extensions;

namespace quadaRa.Core.Services.MQTT.TransformationFactory
{
    public static class MQTTnetClientTransformationFactory
    {
        /// <summary>
        /// Unknown values fall back to ExactlyOnce instead of throwing, so a cast value outside the
        /// three named members still maps. The reverse overload below behaves the same way.
        /// </summary>
        public static MqttQualityOfServiceLevel QosLevel(QoSLevel qos)
        {
            return qos switch
            {
                QoSLevel.AtLeastOnce => MqttQualityOfServiceLevel.AtLeastOnce,
                QoSLevel.AtMostOnce => MqttQualityOfServiceLevel.AtMostOnce,
                QoSLevel.ExactlyOnce => MqttQualityOfServiceLevel.ExactlyOnce,
                _ => MqttQualityOfServiceLevel.ExactlyOnce,
            };
        }

        public static QoSLevel QosLevel(MqttQualityOfServiceLevel qos)
        {
            return qos switch
            {
                MqttQualityOfServiceLevel.AtLeastOnce => QoSLevel.AtLeastOnce,
                MqttQualityOfServiceLevel.AtMostOnce => QoSLevel.AtMostOnce,
                MqttQualityOfServiceLevel.ExactlyOnce => QoSLevel.ExactlyOnce,
                _ => QoSLevel.ExactlyOnce,
            };
        }

        /// <summary>
        /// A null Payload becomes an empty byte array so the ReadOnlySequence can still be built.
        /// Topic and Retain are copied as they are, and QoS is mapped through QosLevel.
        /// </summary>
        public static MqttApplicationMessage MqttMessage(MQTTMessage message)
        {
            return new MqttApplicationMessage
            {
                Payload = new ReadOnlySequence<byte>(message.Payload ?? new byte[0]),
                Topic = message.Topic,
                Retain = message.Retain,
                QualityOfServiceLevel = QosLevel(message.QualityOfServiceLevel)
            };
        }

        /// <summary>
        /// ToArray copies the payload sequence into a new array, so the MQTTMessage does not share
        /// memory with the MQTTnet message. An empty payload gives an empty array.
        /// </summary>
        public static MQTTMessage MqttMessage(MqttApplicationMessage message)
        {
            return new MQTTMessage
            {
                Payload = message.Payload.ToArray(),
                Retain = message.Retain,
                Topic = message.Topic,
                QualityOfServiceLevel = QosLevel(message.QualityOfServiceLevel)
            };
        }

        /// <summary>
        /// Only Topic is set, so each filter keeps MqttTopicFilter's default QoS. An empty input gives
        /// an empty array.
        /// </summary>
        public static MqttTopicFilter[] TopicsFilters(IEnumerable<string> topics)
        {
            return topics.Select(t => new MqttTopicFilter() { Topic = t }).ToArray();
        }
    }
}
