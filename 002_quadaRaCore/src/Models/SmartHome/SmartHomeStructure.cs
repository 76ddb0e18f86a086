/*
 * Root of the smart-home tree. It keeps the MQTT server and port as strings and reads its
 * Compartments as List<Compartment>, which then recurses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using quadaRa.Core.Converter.Json;
using quadaRa.Core.Services.SmartHome;

namespace quadaRa.Core.Models.SmartHome
{
    public class SmartHomeStructure : ISmartHomeStructure
    {
        public string MqttServer { get; set; }
        public string MqttPort { get; set; }

        [JsonConverter(typeof(ConcreteTypeConverter<List<Compartment>>))]
        public IEnumerable<ICompartment> Compartments { get; set; }
    }
}
