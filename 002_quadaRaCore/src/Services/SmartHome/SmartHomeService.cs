/*
 * Routes smart-home reads and writes to either a demo service or the live API plus MQTT, choosing
 * for each account that _galreRo.GetSmartHomeAccount() emits. For a live account, each call first
 * fetches the structure, derives the broker address, and then receives or publishes messages on
 * component topics. Incoming messages are matched back to components by topic. Outgoing updates go
 * to each component's command topic.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.MQTT;
using quadaRa.Core.Services.MQTT.Models;
using quadaRa.Core.Utils;
using Xamarin.Forms;

namespace quadaRa.Core.Services.SmartHome
{
    public class SmartHomeService : Disposer, ISmartHomeService
    {
        private readonly ILogger _logger;
        private readonly ISmartHomeApiService _smartHomeApi;
        private readonly IMQTTConnectionManager _connectionManager;
        private readonly IGalreRo _galreRo;
        private DemoSmartSmartHomeService _demoSmartHomeService;
        /// <summary>
        /// The demo service is created on first use and then reused, so a session with only live
        /// accounts never constructs it.
        /// </summary>
        private DemoSmartSmartHomeService DemoSmartSmartHomeService => _demoSmartHomeService ?? (_demoSmartHomeService = new DemoSmartSmartHomeService());
        private ClientOptions _mqttClientOptions;

        public SmartHomeService(ILogger logger, ISmartHomeApiService smartHomeApi, IMQTTConnectionManager connectionManager, IGalreRo galreRo)
        {
            _logger = logger;
            _smartHomeApi = smartHomeApi;
            _connectionManager = connectionManager;
            _galreRo = galreRo;
        }

        public IObservable<IEnumerable<ICompartment>> GetCompartments()
        {
            return _galreRo.GetSmartHomeAccount().SelectMany(shAccount =>
            {
                // The live path keeps only the compartment list from the structure.
                return shAccount.IsDemoAccount ? DemoSmartSmartHomeService.GetCompartments() : _smartHomeApi.GetSmartHomeStructure().Select(x => x.Compartments);
            });
        }

        public IObservable<ValueUpdate> OnValueUpdate(IComponent forComponent, Action<bool> onConnectionStatusChanged)
        {
            return _galreRo.GetSmartHomeAccount().SelectMany(shAccount =>
            {
                if (shAccount.IsDemoAccount)
                    return DemoSmartSmartHomeService.OnValueUpdate(forComponent, onConnectionStatusChanged);

                return _smartHomeApi.GetSmartHomeStructure()
                    .SelectMany(structure => _connectionManager
                        .ReceiveMessages(shAccount, structure.MqttServer ?? $"mqtt://{shAccount.Domain.RemoveProtocol().RemovePort()}:{structure.MqttPort}", forComponent.TopicPath, onConnectionStatusChanged)
                        .Select(msg => (Component: structure.Compartments.FindComponent(msg.Topic.RemoveCommandOrEventSuffix()), msg.Payload))
                        .Where(x => x.Component != null))
                    .Select(x => new ValueUpdate
                    {
                        Component = x.Component,
                        Payload = x.Payload
                    });
            });
        }

        public IObservable<Unit> SendValueUpdates(IObservable<ValueUpdate> updates)
        {
            return _galreRo.GetSmartHomeAccount().SelectMany(shAccount =>
            {
                // Each update is published retained, with at-least-once QoS, on the component's
                // topic ending in /command. The broker address is derived as in OnValueUpdate.
                if (!shAccount.IsDemoAccount)
                    return _smartHomeApi.GetSmartHomeStructure()
                        .SelectMany(structure => _connectionManager.PublishMessages(shAccount, structure.MqttServer ?? $"mqtt://{shAccount.Domain.RemoveProtocol().RemovePort()}:{structure.MqttPort}", updates
                            .Select(u => new MQTTMessage
                            {
                                Topic = u.Component.TopicPath.AddSuffix("command"),
                                Payload = u.Payload,
                                Retain = true,
                                QualityOfServiceLevel = QoSLevel.AtLeastOnce
                            })));

                return DemoSmartSmartHomeService.SendValueUpdates(updates);
            });
        }
    }
}
