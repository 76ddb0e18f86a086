using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IPClient.Model {
    /// <summary>
    ///     The triggers (door opener, light and extra switches) of the gateway.
    /// </summary>
    public class IpClientTriggerResponse : List<IpClientTriggerResponseInner> {
    }

    [DataContract]
    public class IpClientTriggerResponseInner {
        /// <summary>
        ///     A trigger fires once; a boolean holds a value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum {
            [EnumMember(Value = "trigger")] Trigger = 1,
            [EnumMember(Value = "boolean")] Boolean = 2
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "type", EmitDefaultValue = false)]
        public TypeEnum? Type { get; set; }

        [DataMember(Name = "value", EmitDefaultValue = false)]
        public bool? Value { get; set; }

        [DataMember(Name = "iconHint", EmitDefaultValue = false)]
        public string IconHint { get; set; }
    }

    /// <summary>
    ///     Fires a trigger, or sets the value of a boolean one.
    /// </summary>
    [DataContract]
    public class TriggerRequest {
        [JsonConstructor]
        public TriggerRequest(string id = null, bool? value = null) {
            Id = id;
            Value = value;
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "value", EmitDefaultValue = false)]
        public bool? Value { get; set; }
    }
}
