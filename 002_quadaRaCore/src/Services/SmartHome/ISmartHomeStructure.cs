/*
 * Declares the smart home layout: MQTT server and port as strings, with the server marked
 * obsolete, and the compartments.
 */
using System.Collections.Generic;

namespace quadaRa.Core.Services.SmartHome
{
    public interface ISmartHomeStructure
    {
        [System.Obsolete("used while iot feature is not properly implemented in API")]
        string MqttServer { get; set; }
        string MqttPort { get; set; }
        IEnumerable<ICompartment> Compartments { get; set; }
    }
}
