/*
 * A leaf control of the tree. TopicPath is marked JsonIgnore, so deserialization leaves it null
 * and serialization leaves it out.
 */
using Newtonsoft.Json;
using quadaRa.Core.Services.SmartHome;

namespace quadaRa.Core.Models.SmartHome
{
    public class Component : IComponent
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public ComponentType ComponentType { get; set; }
        public ControlType ControlType { get; set; }

        [JsonIgnore]
        public string TopicPath { get; set; }
    }
}
