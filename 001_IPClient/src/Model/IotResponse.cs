using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IPClient.Model {
    /// <summary>
    ///     The smart-home structure and the port of the gateway's MQTT broker.
    /// </summary>
    [DataContract]
    public class IotResponse {
        [DataMember(Name = "mqtt_port", EmitDefaultValue = false)]
        public string MqttPort { get; set; }

        [DataMember(Name = "compartments", EmitDefaultValue = false)]
        public List<IotCompartment> Compartments { get; set; }
    }
}
