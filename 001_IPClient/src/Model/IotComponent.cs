using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IPClient.Model {
    /// <summary>
    ///     IoT Component.
    /// </summary>
    [DataContract]
    public class IotComponent : IEquatable<IotComponent>, IValidatableObject {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IotComponent" /> class.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="label">Label.</param>
        /// <param name="componentType">ComponentType.</param>
        /// <param name="controlType">ControlType.</param>
        [JsonConstructorAttribute]
        public IotComponent(string id = null, string label = null, string componentType = null,
            string controlType = null) {
            // All values are optional and stored as given. Null fields are left out of the JSON
            // because EmitDefaultValue is false.
            Id = id;
            Label = label;
            // Component and control types are free-form strings with no check against any known
            // set.
            ComponentType = componentType;
            ControlType = controlType;
        }

        /// <summary>
        ///     Gets or Sets Id
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        /// <summary>
        ///     Gets or Sets Label
        /// </summary>
        [DataMember(Name = "label", EmitDefaultValue = false)]
        public string Label { get; set; }

        /// <summary>
        ///     Gets or Sets ComponentType
        /// </summary>
        [DataMember(Name = "component_type", EmitDefaultValue = false)]
        public string ComponentType { get; set; }

        /// <summary>
        ///     Gets or Sets ControlType
        /// </summary>
        [DataMember(Name = "control_type", EmitDefaultValue = false)]
        public string ControlType { get; set; }

        /// <summary>
        ///     Returns true if IotComponent instances are equal
        /// </summary>
        /// <param name="other">Instance of IotComponent to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IotComponent other) {
            // A null argument is never equal. Two fields that are both null count as equal.
            if (other == null)
                return false;

            // All four fields must match with case-sensitive ordinal string comparison. No hash
            // code override goes with this, so hashed collections still use reference identity.
            return
                (Id == other.Id ||
                 Id != null &&
                 Id.Equals(other.Id)
                ) &&
                (Label == other.Label ||
                 Label != null &&
                 Label.Equals(other.Label)
                ) &&
                (ComponentType == other.ComponentType ||
                 ComponentType != null &&
                 ComponentType.Equals(other.ComponentType)
                ) &&
                (ControlType == other.ControlType ||
                 ControlType != null &&
                 ControlType.Equals(other.ControlType)
                );
        }

        /// <summary>
        ///     To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            // No validation rules exist, so any instance, even one with every field null, passes
            // with no results.
            yield break;
        }

        /// <summary>
        ///     Get the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public virtual string ToJson() {
            // Output is indented JSON that uses the snake_case member names declared on the
            // properties, such as "component_type".
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
