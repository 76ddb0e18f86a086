/*
 * Declares how callers receive messages for one topic from a broker and publish a message stream
 * to it, each returned as an observable.
 */
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.MQTT.Models;
using System;
using System.Reactive;

namespace quadaRa.Core.Services.MQTT
{
    public interface IMQTTConnectionManager
    {
        IObservable<MQTTMessage> ReceiveMessages(IAccount account, string mqttBrokerUrl, string topic, Action<bool> onConnectionStatusChanged);
        IObservable<Unit> PublishMessages(IAccount account, string mqttBrokerUrl, IObservable<MQTTMessage> messages);
    }
}
