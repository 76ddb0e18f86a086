/*
 * Shares one MQTT client per broker URL between receive and publish streams. GetAliveClient finds
 * or creates the client under a lock, then connects it with the account's credentials and a fresh
 * client id. Each stream takes a handle from that client's AutoRefCountDisposable and disposes it
 * in Finally. A false from ConnectionStatus is turned into an error. Retry then waits one second
 * and runs the chain again from GetAliveClient, which replaces a client whose disposable is
 * already disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using MvvmCross;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.MQTT.Models;
using quadaRa.Core.Services.MQTT.Parser;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.MQTT;
using quadaRa.Core.Services.MQTT.TransformationFactory;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Utils;
using IAccount = quadaRa.Core.Services.Api.IAccount;

namespace quadaRa.Core.Services.MQTT
{
    public class MQTTConnectionManager : IMQTTConnectionManager
    {
        private readonly ILogger _logger;
        private readonly IUriParser _uriParser;

        /// <summary>
        /// Keyed by the broker URL string exactly as passed, so two spellings of the same broker
        /// get separate clients. It is read and written only inside the lock in GetAliveClient.
        /// </summary>
        private readonly Dictionary<string, MQTTClientLife> _clients =
            new Dictionary<string, MQTTClientLife>();

        public MQTTConnectionManager(ILogger logger, IUriParser uriParser)
        {
            _logger = logger;
            _uriParser = uriParser;
        }

        public IObservable<MQTTMessage> ReceiveMessages(IAccount account, string mqttBrokerUrl,
                                                        string topic,
                                                        Action<bool> onConnectionStatusChanged)
        {
            // FromAsync is cold, so each subscription, including each one made by Retry, calls
            // GetAliveClient again. In the tuple, Item1 is the client and Item2 is the handle
            // taken for this subscription.
            return Observable.FromAsync(() => GetAliveClient(mqttBrokerUrl, account),
                                        Schedulers.TaskPool)
                             .Select(life => (life.Client, life.Disposable.GetDisposable()))
                             .SelectMany(x => x.Item1.Message
                                               .Where(u =>
                                                          u.Topic.RemoveCommandOrEventSuffix() ==
                                                          topic)
                                               .PrepareAsync(async () =>
                                                             {
                                                                 // Subscribes at the broker to the topic with a '#'
                                                                 // suffix, MQTT's multi-level wildcard. The Where
                                                                 // above then keeps only messages whose topic equals
                                                                 // the requested topic once
                                                                 // RemoveCommandOrEventSuffix strips the command or
                                                                 // event suffix.
                                                                 await x.Item1.Subscribe(topic
                                                                                        .AddSuffix("#"));
                                                                 // Reported only after the broker subscribe
                                                                 // completes. DoError reports false when the chain
                                                                 // fails, including on a disconnect.
                                                                 onConnectionStatusChanged(true);
                                                             },
                                                             Schedulers.TaskPool)
                                               .Finally(async () =>
                                                        {
                                                            // Finally takes a plain Action, so this async lambda
                                                            // runs detached and nothing awaits it. An exception
                                                            // here would reach no caller, so it is caught and
                                                            // logged instead.
                                                            try
                                                            {
                                                                if (x.Item1.IsConnected)
                                                                    await x.Item1
                                                                       .Unsubscribe(topic
                                                                          .AddSuffix("#"));
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                _logger.LogException(e);
                                                            }
                                                        })
                                               .Finally(() => x.Item2.Dispose())
                                               .ErrorWhenClientDisconnects(x.Item1)
                                               .DoError(err => onConnectionStatusChanged(false)))
                             .Retry(null, TimeSpan.FromSeconds(1),
                                    Schedulers.TaskPool);
        }

        /// <summary>
        /// Each message is published in its own FromAsync, and SelectMany starts the next publish
        /// without waiting for the previous one, so publishes can overlap. A retry resubscribes to
        /// messages, which restarts a cold source from its beginning.
        /// </summary>
        public IObservable<Unit> PublishMessages(IAccount account, string mqttBrokerUrl,
                                                 IObservable<MQTTMessage> messages)
        {
            return Observable.FromAsync(() => GetAliveClient(mqttBrokerUrl, account),
                                        Schedulers.TaskPool)
                             .Select(life => (life.Client, life.Disposable.GetDisposable()))
                             .SelectMany(x => messages
                                               .SelectMany(msg => Observable.FromAsync(() =>
                                                                       x.Item1.Publish(msg),
                                                                   Schedulers.TaskPool))
                                               .Finally(() => x.Item2.Dispose())
                                               .ErrorWhenClientDisconnects(x.Item1))
                             .Retry(null, TimeSpan.FromSeconds(1), Schedulers.TaskPool);
        }

        private async Task<MQTTClientLife> GetAliveClient(string mqttBrokerUrl, IAccount account)
        {
            MQTTClientLife life;
            lock (_clients)
            {
                // A new client is needed when none is cached, the entry is null, or its disposable
                // is null or disposed. The 'is null or true' pattern covers the nulls produced by
                // the ?. chain.
                if (!_clients.TryGetValue(mqttBrokerUrl, out life) ||
                    life?.Disposable?.IsDisposed is null or true)
                {
                    var client = Mvx.IoCProvider.Resolve<IMQTTClient>();
                    // The entry for this URL is overwritten, so later callers with the same URL
                    // share the new client.
                    life = new MQTTClientLife(client, new AutoRefCountDisposable(client));
                    _clients[mqttBrokerUrl] = life;
                }
            }

            // Runs outside the lock. A client that is already connecting is returned without
            // waiting for the connect to finish.
            if (!life.Client.IsConnected && !life.Client.IsConnecting)
            {
                var uri = _uriParser.Parse(mqttBrokerUrl);
                // A new GUID-based id on every connect, so two connections never present the same
                // id to the broker.
                uri.ClientId = $"mqtt_client_{System.Guid.NewGuid()}";
                uri.UserName = account.Username;
                // The username and password replace the nulls that UriParser leaves in the
                // options.
                uri.Password = account.Password.AsString();
                await life.Client.Connect(uri);
            }

            return life;
        }
    }

    /// <summary>
    /// Pairs a cached client with the AutoRefCountDisposable that streams take handles from. Once
    /// that disposable is disposed, GetAliveClient builds a new pair for the URL.
    /// </summary>
    public class MQTTClientLife
    {
        public IMQTTClient Client { get; }
        public AutoRefCountDisposable Disposable { get; }

        public MQTTClientLife(IMQTTClient client, AutoRefCountDisposable disposable)
        {
            Client = client;
            Disposable = disposable;
        }
    }

    public static class MqttClientConnectionExtensions
    {
        /// <summary>
        /// Merges obs with a sequence that never emits a value but fails with
        /// MqttCommunicationException at the first false that passes WhereIsFalse on
        /// ConnectionStatus. The Select only gives that sequence type T so Merge accepts it.
        /// </summary>
        public static IObservable<T> ErrorWhenClientDisconnects<T>(this IObservable<T> obs,
                                                                   IMQTTClient client)
        {
            return Observable.Merge(obs,
                                    client.ConnectionStatus.WhereIsFalse().Do(_ =>
                                        throw new MqttCommunicationException(
                                            $"{client} has disconnected")).IgnoreElements()
                                          .Select(_ => default(T)));
        }

        /// <summary>
        /// Emits each life first through StartWith, then fails when that client's ConnectionStatus
        /// yields a false. The cast to null only fixes the element type, since IgnoreElements lets
        /// no value through.
        /// </summary>
        public static IObservable<MQTTClientLife> ErrorWhenClientDisconnects(
            this IObservable<MQTTClientLife> obs)
        {
            return obs.SelectMany(x =>
                                      x.Client.ConnectionStatus.WhereIsFalse()
                                       .Do(_ =>
                                               throw new MqttCommunicationException(
                                                   $"{x.Client} has disconnected"))
                                       .IgnoreElements()
                                       .Select(_ => (MQTTClientLife) null)
                                       .StartWith(x));
        }
    }
}
