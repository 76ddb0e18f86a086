/*
 * A node of the smart-home tree that holds child compartments and components. Json.NET fills the
 * interface-typed lists as List<Compartment> and List<Component>, and this recurses through nested
 * compartments.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using quadaRa.Core.Converter.Json;
using quadaRa.Core.Services.SmartHome;

namespace quadaRa.Core.Models.SmartHome
{
    public class Compartment : ICompartment
    {
        public string Id { get; set; }
        public string Label { get; set; }

        [JsonConverter(typeof(ConcreteTypeConverter<List<Compartment>>))]
        public IEnumerable<ICompartment> Compartments { get; set; }

        [JsonConverter(typeof(ConcreteTypeConverter<List<Component>>))]
        public IEnumerable<IComponent> Components { get; set; }
    }
}
