/*
 * Serves a fixed, in-memory smart home layout and generates random value updates for it.
 * GetCompartments hands out the static tree. OnValueUpdate builds five update factories that point
 * into that tree by position. It emits one update from each factory at subscription, then keeps
 * producing random updates on a 30-second timer. It passes on only the updates for the requested
 * component. SendValueUpdates discards outgoing changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using MvvmCross;
using quadaRa.Core.Models.SmartHome;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.SmartHome
{
    public class DemoSmartSmartHomeService : ISmartHomeService
    {
        /// <summary>
        /// The tree is static and shared by every instance and call. OnValueUpdate reaches
        /// components by list position; for example, ElementAt(1).Components.ElementAt(2) is the
        /// living room slider. Reordering compartments or components here therefore changes which
        /// component each fake update targets. The curtain and the garage door have no factory and
        /// never receive updates.
        /// </summary>
        private static readonly SmartHomeStructure Structure = new SmartHomeStructure
        {
            MqttServer = "DemoMode",
            Compartments = new List<ICompartment>
            {
                new Compartment
                {
                    Label = "Küche",
                    Id = "1",
                    Components = new List<IComponent>
                    {
                        new Component
                        {
                            Label = "Licht",
                            Id = "01",
                            TopicPath = "1/01",
                            ComponentType = ComponentType.Light,
                            ControlType = ControlType.Toggle,
                        },
                    },
                    Compartments = new List<ICompartment>
                    {
                        new Compartment
                        {
                            Label = "Kühlschrank",
                            Id = "1.1",
                            Components = new List<IComponent>
                            {
                                new Component
                                {
                                    Label = "Temperatur",
                                    Id = "1",
                                    TopicPath = "1/1.1/1",
                                    ComponentType = ComponentType.Temperature,
                                    ControlType = ControlType.Textbox,
                                },
                                new Component
                                {
                                    Label = "Feuchtigkeit",
                                    Id = "2",
                                    TopicPath = "1/1.1/2",
                                    ComponentType = ComponentType.Humidity,
                                    ControlType = ControlType.Textbox
                                }
                            }
                        }
                    }
                },
                new Compartment
                {
                    Label = "Wohnzimmer",
                    Id = "2",
                    Components = new List<IComponent>
                    {
                        new Component
                        {
                            Label = "Fenster",
                            Id = "1",
                            TopicPath = "2/1",
                            ComponentType = ComponentType.Window,
                            ControlType = ControlType.Textbox
                        },
                        new Component
                        {
                            Label = "Vorhänge",
                            Id = "2",
                            TopicPath = "2/2",
                            ComponentType = ComponentType.Curtain,
                            ControlType = ControlType.UpDownSwitch,
                        },
                        new Component
                        {
                            Label = "Lampen",
                            Id = "3",
                            TopicPath = "2/3",
                            ComponentType = ComponentType.Brightness,
                            ControlType = ControlType.Slider,
                        }
                    }
                },

                new Compartment
                {
                    Label = "Garage",
                    Id = "3",
                    Components = new List<IComponent>
                    {
                        new Component
                        {
                            Label = "Garagentor",
                            Id = "1",
                            TopicPath = "3/1",
                            ComponentType = ComponentType.DoorOpener,
                            ControlType = ControlType.Taster
                        }
                    }
                }
            }
        };

        /// <summary>
        /// These are pools of payload strings. Each factory picks one entry with rand.Next(0,
        /// Length), whose upper bound is exclusive, so every entry can be chosen.
        /// </summary>
        private static readonly string[] Toggle = {"ON", "OFF"};
        private static readonly string[] Temperature = {"0°C", "2°C", "4°C", "6°C", "8°C", "10°C"};
        private static readonly string[] Percent = {"0", "25", "50", "100"};
        private static readonly string[] OpenClosed = {"Offen", "Geschlossen"};

        /// <summary>
        /// Returns the same static list on every call, so consumers share those objects rather than
        /// receiving copies.
        /// </summary>
        public IObservable<IEnumerable<ICompartment>> GetCompartments()
            => Observable.Return(Structure.Compartments);

        public IObservable<ValueUpdate> OnValueUpdate(IComponent component, Action<bool> a)
        {
            // One Random per call is captured by all factories and the timer, so separate calls
            // produce independent sequences.
            var rand = new Random();

            // Order matters here. Indices 0 and 1, the kitchen light and the living room
            // brightness, appear only in the initial burst, because the timer picks from index 2
            // upward. Humidity reuses the percent pool and appends a percent sign, so "50" becomes
            // "50%".
            Func<ValueUpdate>[] valueUpdates =
            {
                ()
                    => new ValueUpdate
                    {
                        Component = Structure.Compartments.First().Components.First(),
                        Payload = Encoding.UTF8.GetBytes(Toggle[rand.Next(0, Toggle.Length)])
                    },
                ()
                    => new ValueUpdate
                    {
                        Component = Structure.Compartments.ElementAt(1).Components.ElementAt(2),
                        Payload = Encoding.UTF8.GetBytes(Percent[rand.Next(0, Percent.Length)]),
                    },
                ()
                    => new ValueUpdate
                    {
                        Component = Structure.Compartments.ElementAt(1).Components.First(),
                        Payload = Encoding.UTF8.GetBytes(OpenClosed[rand.Next(0, OpenClosed.Length)]),
                    },
                ()
                    => new ValueUpdate
                    {
                        Component = Structure.Compartments.First().Compartments.First().Components.First(),
                        Payload = Encoding.UTF8.GetBytes(Temperature[rand.Next(0, Temperature.Length)]),
                    },
                ()
                    => new ValueUpdate
                    {
                        Component = Structure.Compartments.First().Compartments.First().Components.ElementAt(1),
                        Payload = Encoding.UTF8.GetBytes(Percent[rand.Next(0, Percent.Length)] + "%"),
                    }
            };

            // Concat first emits all five startup values in array order, then switches to the
            // timer. Each 30-second tick calls rand.Next(2, 5), so it picks window, temperature or
            // humidity, each with a one-in-three chance. Because the filter runs after generation,
            // a window subscriber sees on average one timer update every 90 seconds, while a light
            // subscriber sees only its startup value. The scheduler is resolved from the IoC
            // container when this method is called, so IKnowAllSchedulers must already be
            // registered.
            return Observable
                .Concat(
                    valueUpdates.ToObservable().Select(valueUpdateFunc => valueUpdateFunc()),

                    Observable.Interval(TimeSpan.FromSeconds(30), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                        .Select(x => valueUpdates[rand.Next(2, valueUpdates.Length)]()))
                .Where(x => x.Component.Equals(component));
        }

        /// <summary>
        /// Returns a sequence that completes at once without subscribing to updates, so commands
        /// sent here change no state and emit nothing.
        /// </summary>
        public IObservable<Unit> SendValueUpdates(IObservable<ValueUpdate> updates)
            => Observable.Empty<Unit>();
    }
}
