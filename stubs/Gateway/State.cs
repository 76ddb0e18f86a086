// Stand-in for the gateway device's memory: the call log, cameras, triggers, messages, news, push tokens,
// parcel box (shipping providers, deliverers, shipments) and the smart-home components it serves.
// Kept in memory; pictures and recordings go to the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IPClient.Model;

namespace Gateway
{
    public class State
    {
        public readonly object Lock = new object();
        private readonly Settings _settings;
        private readonly Random _random = new Random();
        private int _nextCallId = 1, _nextMessageId = 1, _nextDelivererId = 1, _nextShipmentId = 1;

        public List<CallLogResponseInner> CallLog { get; } = new List<CallLogResponseInner>();

        public CameraResponse Cameras { get; } = new CameraResponse
        {
            new CameraResponseInner { Id = "camera1", Name = "Front door" },
            new CameraResponseInner { Id = "camera2", Name = "Garden gate" }
        };

        public string ActiveCameraId { get; set; } = "camera1";

        public IpClientTriggerResponse Triggers { get; } = new IpClientTriggerResponse
        {
            new IpClientTriggerResponseInner { Id = "Open", Name = "Door opener", Type = IpClientTriggerResponseInner.TypeEnum.Trigger, IconHint = "D" },
            new IpClientTriggerResponseInner { Id = "LightKey", Name = "Light", Type = IpClientTriggerResponseInner.TypeEnum.Trigger, IconHint = "L" },
            new IpClientTriggerResponseInner { Id = "Concierge", Name = "Concierge", Type = IpClientTriggerResponseInner.TypeEnum.Trigger, IconHint = "S" },
            new IpClientTriggerResponseInner { Id = "Garage", Name = "Garage door", Type = IpClientTriggerResponseInner.TypeEnum.Boolean, Value = false, IconHint = "C" }
        };

        public List<IpClientMessageResponseInner> Messages { get; } = new List<IpClientMessageResponseInner>();

        /// <summary>The vendor's news feed (the outside news server the app's "NewsURL" names), newest first.</summary>
        public List<MELTENEXNews> News { get; } = new List<MELTENEXNews>();

        /// <summary>The last notification info each user posted (its push token).</summary>
        public Dictionary<string, NotificationInfoRequest> NotificationInfos { get; } = new Dictionary<string, NotificationInfoRequest>();

        public List<ShippingProvider> ShippingProviders { get; } = new List<ShippingProvider>
        {
            new ShippingProvider { Id = 1, Name = "Parcel Post" },
            new ShippingProvider { Id = 2, Name = "Express Courier" },
            new ShippingProvider { Id = 3, Name = "City Delivery" }
        };

        public List<Deliverer> Deliverers { get; } = new List<Deliverer>();
        public List<Shipment> Shipments { get; } = new List<Shipment>();

        /// <summary>The smart-home structure that /iot/compartments lists; its values live in Components.</summary>
        public List<IotCompartment> Compartments { get; } = new List<IotCompartment>
        {
            new IotCompartment("house", "House", new List<IotCompartment>
            {
                new IotCompartment("kitchen", "Kitchen", null, new List<IotComponent>
                {
                    new IotComponent("light", "Ceiling light", "Light", "Toggle"),
                    new IotComponent("temperature", "Temperature", "Temperature", "Textbox")
                }),
                new IotCompartment("living", "Living room", null, new List<IotComponent>
                {
                    new IotComponent("curtain", "Curtains", "Curtain", "UpDownSwitch"),
                    new IotComponent("lamps", "Lamps", "Brightness", "Slider"),
                    new IotComponent("window", "Window", "Window", "Textbox")
                })
            }, new List<IotComponent> { new IotComponent("humidity", "Humidity", "Humidity", "Textbox") }),
            new IotCompartment("garage", "Garage", null, new List<IotComponent>
            {
                new IotComponent("door", "Garage door", "DoorOpener", "Taster")
            })
        };

        /// <summary>Component values by topic path ("house/kitchen/light").</summary>
        public Dictionary<string, string> Components { get; } = new Dictionary<string, string>
        {
            ["house/kitchen/light"] = "OFF",
            ["house/kitchen/temperature"] = "21.5 °C",
            ["house/living/curtain"] = "STOP",
            ["house/living/lamps"] = "50",
            ["house/living/window"] = "Closed",
            ["house/humidity"] = "45 %",
            ["garage/door"] = "OFF"
        };

        public State(Settings settings)
        {
            _settings = settings;
            AddMessage("Welcome", "Your gateway is ready.", "info");
        }

        /// <summary>A door call: an entry with the camera picture taken now. Status OK means not yet viewed.</summary>
        public CallLogResponseInner AddCall(string cameraId)
        {
            lock (Lock)
            {
                var camera = Cameras.FirstOrDefault(c => c.Id == cameraId) ?? Cameras[0];
                var id = _nextCallId++;
                var picture = $"call-{id}.jpg";
                File.WriteAllBytes(Path.Combine(_settings.DataDir, picture), Media.Picture(camera.Name, DateTime.Now, id));
                var entry = new CallLogResponseInner
                {
                    Id = id,
                    DateTime = DateTime.Now,
                    Status = CallLogResponseInner.StatusEnum.OK,
                    PicturePath = "/files/" + picture,
                    Address = camera.Id,
                    Name = camera.Name,
                    Info = "Door call"
                };
                CallLog.Insert(0, entry);
                return entry;
            }
        }

        /// <summary>An unanswered call leaves a mailbox message: the visitor's recording, as WAV.</summary>
        public void AddMailbox(CallLogResponseInner entry)
        {
            lock (Lock)
                if (!CallLog.Contains(entry)) return;
            var name = $"call-{entry.Id}.wav";
            File.WriteAllBytes(Path.Combine(_settings.DataDir, name), Media.Wav(Media.Tone(3, entry.Id ?? 1)));
            lock (Lock)
            {
                entry.MediaPath = "/files/" + name;
                entry.Info = "Mailbox message";
            }
        }

        public IpClientMessageResponseInner AddMessage(string title, string text, string type)
        {
            lock (Lock)
            {
                var message = new IpClientMessageResponseInner
                {
                    Id = (_nextMessageId++).ToString(),
                    DateTime = DateTime.Now,
                    Title = title,
                    Text = text,
                    Type = type,
                    DeletableByUser = true
                };
                Messages.Insert(0, message);
                return message;
            }
        }

        public MELTENEXNews AddNews(string title, string text)
        {
            lock (Lock)
            {
                var news = new MELTENEXNews { ID = "news-" + (News.Count + 1), Date = DateTime.Now, Title = title, Text = text, Type = "info" };
                News.Insert(0, news);
                return news;
            }
        }

        public Deliverer AddDeliverer(int? shippingProviderId, string name)
        {
            lock (Lock)
            {
                var deliverer = new Deliverer
                {
                    Id = _nextDelivererId++,
                    Name = name,
                    ShippingProviderId = shippingProviderId,
                    DeliveryPin = NewPin(),
                    DeliveryPinTransmitted = false
                };
                Deliverers.Add(deliverer);
                return deliverer;
            }
        }

        public string NewPin()
        {
            lock (_random)
                return _random.Next(100000, 1000000).ToString();
        }

        /// <summary>A deliverer puts a parcel into the box: the shipment is delivered and waits for removal.</summary>
        public Shipment Deliver(int? delivererId, Shipment.BoxSizeEnum? boxSize)
        {
            lock (Lock)
            {
                var deliverer = Deliverers.FirstOrDefault(d => d.Id == delivererId);
                var shipment = new Shipment
                {
                    Id = _nextShipmentId++,
                    Info = "Parcel from " + (deliverer?.Name ?? "a deliverer"),
                    Status = Shipment.StatusEnum.Delivered,
                    BoxSize = boxSize ?? Shipment.BoxSizeEnum.M,
                    DeliveryTime = DateTime.Now,
                    DelivererId = deliverer?.Id,
                    RemovalPin = NewPin()
                };
                Shipments.Insert(0, shipment);
                return shipment;
            }
        }

        public int UnviewedCalls
        {
            get { lock (Lock) return CallLog.Count(c => c.Status == CallLogResponseInner.StatusEnum.OK); }
        }

        public int DeliveredShipments
        {
            get { lock (Lock) return Shipments.Count(s => s.Status == Shipment.StatusEnum.Delivered); }
        }
    }
}
