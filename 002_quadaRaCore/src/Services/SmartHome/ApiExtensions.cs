/*
 * Converts the IPClient IoT response model into the app's smart-home interfaces, recursing through
 * nested compartments and the components in each. A null input maps to null, and a null child list
 * stays null rather than becoming empty.
 */
using System;
using System.Linq;
using Component = quadaRa.Core.Models.SmartHome.Component;

namespace quadaRa.Core.Services.SmartHome
{
    public static class ApiExtensions
    {
        public static ISmartHomeStructure ToSmartHomeStructure(this IPClient.Model.IotResponse iot)
        {
            return iot == null ? null : new Models.SmartHome.SmartHomeStructure
            {
                MqttPort = iot.MqttPort,
                Compartments = iot.Compartments?.Select(ToCompartment).ToList()
            };
        }

        public static ICompartment ToCompartment(this IPClient.Model.IotCompartment compartment)
        {
            return compartment == null ? null : new Models.SmartHome.Compartment
            {
                Id = compartment.Id,
                Label = compartment.Label,
                Components = compartment.Components?.Select(ToComponent).ToList(),
                Compartments = compartment.Compartments?.Select(ToCompartment).ToList()
            };
        }

        public static IComponent ToComponent(this IPClient.Model.IotComponent component)
        {
            return component == null ? null : new Component
            {
                Id = component.Id,
                Label = component.Label,
                ComponentType = Enum.TryParse<ComponentType>(component.ComponentType, ignoreCase: true, out var type) ? type : default(ComponentType),
                ControlType = Enum.TryParse<ControlType>(component.ControlType, ignoreCase: true, out var controlType) ? controlType : default(ControlType)
            };
        }
    }
}
