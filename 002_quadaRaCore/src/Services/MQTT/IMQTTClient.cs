/*
 * Declares an MQTT client that connects with options, disconnects, subscribes and unsubscribes to
 * topics, and publishes messages. Incoming messages and connection status arrive on observables.
 * As an IDisposer, it also accepts other disposables through DisposeMeToo.
 */
using quadaRa.Core.Services.MQTT.Models;
using quadaRa.Core.Utils;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace quadaRa.Core.Services.MQTT
{
    public interface IMQTTClient : IDisposer
    {
        bool IsConnected { get; }
        bool IsConnecting { get; }
        IObservable<bool> ConnectionStatus { get; }
        IObservable<MQTTMessage> Message { get; }
        Task Connect(ClientOptions options);
        Task Disconnect();
        Task Subscribe(params string[] topics);
        Task Unsubscribe(params string[] topics);
        Task Publish(MQTTMessage message);
    }
}
