/*
 * Wraps an MQTTnet client behind the app's own MQTT client interface, turning library events into
 * observables and library result codes into exceptions. The constructor wires the connect,
 * disconnect and message-received handlers: a successful connect pushes true and a disconnect
 * pushes false on ConnectionStatus, and each incoming message is transformed and replayed to
 * Message subscribers. Subscribe, Unsubscribe and Publish throw unless Connect has succeeded
 * first. The library client and the message subject are released together with this object.
 */
using MQTTnet;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.MQTT.Models;
using quadaRa.Core.Services.MQTT.TransformationFactory;
using quadaRa.Core.Services.MqttClient.Exceptions;
using quadaRa.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using IMqttClient = quadaRa.Core.Services.MQTT.IMQTTClient;

namespace quadaRa.Droid.Services.MQTTClient
{
    public class MQTTnetClient : Disposer, IMqttClient
    {
        private readonly MQTTnet.IMqttClient _mqttClient;
        private readonly ILogger _logger;
        /// <summary>
        /// A plain Subject, so a subscriber that attaches late misses earlier status changes.
        /// </summary>
        private readonly Subject<bool> _connectionStatus = new Subject<bool>();
        /// <summary>
        /// Keeps the last 100 messages, so a subscriber attaching after messages have arrived still
        /// receives up to those 100.
        /// </summary>
        private readonly ReplaySubject<MQTTMessage> _message = new ReplaySubject<MQTTMessage>(100);
        public bool IsConnected => _mqttClient.IsConnected;

        public bool IsConnecting { get; private set; }

        public IObservable<bool> ConnectionStatus => _connectionStatus;

        public IObservable<MQTTMessage> Message { get; }

        public MQTTnetClient(ILogger logger)
        {
            _logger = logger;
            Message = _message;

            MqttClientFactory factory = new MqttClientFactory();
            _mqttClient = factory.CreateMqttClient();

            // Only a Success result code emits true; any other result is logged but emits nothing
            // here.
            _mqttClient.ConnectedAsync += async args =>
            {
                _logger.Log($"MQTT client connectionhandler status: {args.ConnectResult}");

                if (args.ConnectResult.ResultCode == MqttClientConnectResultCode.Success)
                {
                    _connectionStatus.OnNext(true);
                }
            };

            _mqttClient.DisconnectedAsync += async args => _connectionStatus.OnNext(false);

            _mqttClient.ApplicationMessageReceivedAsync += async args =>
                _message.OnNext(MQTTnetClientTransformationFactory.MqttMessage(args.ApplicationMessage));

            // Releases the library client and the message subject; this cleanup is handed to this
            // Disposer through DependsOn.
            Disposable.Create(() =>
            {
                _mqttClient.Dispose();
                _message.Dispose();
            }).DependsOn(this);
        }

        /// <summary>
        /// Returns early without reconnecting when already connected, even if the options differ.
        /// The finally block resets IsConnecting on every exit, including that early return and any
        /// thrown exception.
        /// </summary>
        public async Task Connect(ClientOptions options)
        {
            try
            {
                IsConnecting = true;
                if (_mqttClient.IsConnected)
                {
                    return;
                }

                MqttClientOptions mqttClientOptions = new MqttClientOptionsBuilder()
                    .WithTcpServer(options.Server, options.Port)
                    .WithCredentials(options.UserName, options.Password)
                    .WithClientId(options.ClientId)
                    .Build();

                MqttClientConnectResult result = await _mqttClient
                    .ConnectAsync(mqttClientOptions)
                    .ConfigureAwait(false);

                // Any non-Success code is raised as MQTTAuthenticationException carrying the
                // server's response information, whatever the specific code was.
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                {
                    throw new MQTTAuthenticationException(result.ResponseInformation);
                }
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// IsConnecting is cleared as soon as DisconnectAsync has started, before the returned task
        /// completes.
        /// </summary>
        public Task Disconnect()
        {
            try
            {
                return _mqttClient.DisconnectAsync();
            }
            finally
            {
                IsConnecting = false;
            }
        }

        public async Task Subscribe(params string[] topics)
        {
            // Arguments are checked before the connection state, so an empty topic list throws
            // ArgumentException even when disconnected.
            ThrowWhenNoTopics(topics);
            ThrowWhenNotConnected();

            var topicFilters = MQTTnetClientTransformationFactory.TopicsFilters(topics);

            _logger.Log("MQTT client subscribing to " + string.Join(",", topics));

            MqttClientSubscribeResult result = await _mqttClient.SubscribeAsync(new MqttClientSubscribeOptions { TopicFilters = topicFilters.ToList() })
                .ConfigureAwait(false);

            ThrowWhenAnySubscriptionFailed(result);
        }

        private static void ThrowWhenNoTopics(string[] topics)
        {
            if (topics == null || topics.Length == 0)
            {
                throw new ArgumentException(nameof(topics));
            }
        }

        private void ThrowWhenNotConnected()
        {
            if (!IsConnected)
            {
                throw new ApplicationException("You have to connect first!");
            }
        }

        /// <summary>
        /// Collects every rejected topic into one MQTTTopicException instead of stopping at the
        /// first. For example, subscribing to three topics where one comes back with a non-granted
        /// code throws with just that one topic.
        /// </summary>
        private static void ThrowWhenAnySubscriptionFailed(MqttClientSubscribeResult result)
        {
            List<MqttClientSubscribeResultItem> failedResults = result.Items
                .Where(TopicSubscriptionResultHasError)
                .ToList();

            if (failedResults.Any())
            {
                throw new MQTTTopicException
                {
                    Topics = failedResults.Select(t => t.TopicFilter.Topic).ToArray()
                };
            }
        }

        /// <summary>
        /// Any result code other than the three granted QoS levels counts as a failure.
        /// </summary>
        private static bool TopicSubscriptionResultHasError(MqttClientSubscribeResultItem result)
        {
            return result.ResultCode != MqttClientSubscribeResultCode.GrantedQoS0 &&
                   result.ResultCode != MqttClientSubscribeResultCode.GrantedQoS1 &&
                   result.ResultCode != MqttClientSubscribeResultCode.GrantedQoS2;
        }

        public async Task Unsubscribe(params string[] topics)
        {
            ThrowWhenNoTopics(topics);
            ThrowWhenNotConnected();

            _logger.Log("MQTT client unsubscribing from " + string.Join(",", topics));

            MqttClientUnsubscribeResult result = await _mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptions { TopicFilters = topics.ToList() })
                .ConfigureAwait(false);

            ThrowWhenAnyUnsubscriptionFailed(result);
        }

        /// <summary>
        /// Unsubscribe result items carry the topic filter itself, so it goes into Topics as is,
        /// whereas the subscribe path reads TopicFilter.Topic.
        /// </summary>
        private static void ThrowWhenAnyUnsubscriptionFailed(MqttClientUnsubscribeResult result)
        {
            List<MqttClientUnsubscribeResultItem> failedResults = result.Items
                .Where(i => i.ResultCode != MqttClientUnsubscribeResultCode.Success)
                .ToList();

            if (failedResults.Any())
            {
                throw new MQTTTopicException
                {
                    Topics = failedResults.Select(t => t.TopicFilter).ToArray()
                };
            }
        }

        /// <summary>
        /// A null message is rejected before the connection check. A publish whose reason code is
        /// not Success throws MQTTPublishException with the server's reason string.
        /// </summary>
        public async Task Publish(MQTTMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            ThrowWhenNotConnected();

            MqttApplicationMessage appMessage = MQTTnetClientTransformationFactory.MqttMessage(message);
            MqttClientPublishResult result = await _mqttClient.PublishAsync(appMessage)
                .ConfigureAwait(false);

            if (result.ReasonCode != MqttClientPublishReasonCode.Success)
            {
                throw new MQTTPublishException
                {
                    Reason = result.ReasonString
                };
            }
        }
    }
}
