using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IPClient.Model {
    /// <summary>
    ///     IoT Compartment.
    /// </summary>
    [DataContract]
    public class IotCompartment : IEquatable<IotCompartment>, IValidatableObject {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IotCompartment" /> class.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="label">Label.</param>
        /// <param name="compartments">Compartments.</param>
        /// <param name="components">Components.</param>
        [JsonConstructorAttribute]
        public IotCompartment(string id = null, string label = null, List<IotCompartment> compartments = null,
            List<IotComponent> components = null) {
            // Every argument is optional and is stored without copying or validation, so nulls and
            // shared lists are kept as given.
            Id = id;
            Label = label;
            // Compartments can nest to any depth, and each child holds its own compartments and
            // components.
            Compartments = compartments;
            // A null list is left out of serialized output because EmitDefaultValue is false,
            // while an empty list is still written.
            Components = components;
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
        ///     Gets or Sets Compartments
        /// </summary>
        [DataMember(Name = "compartments", EmitDefaultValue = false)]
        public List<IotCompartment> Compartments { get; set; }

        /// <summary>
        ///     Gets or Sets Components
        /// </summary>
        [DataMember(Name = "components", EmitDefaultValue = false)]
        public List<IotComponent> Components { get; set; }

        /// <summary>
        ///     Returns true if IotCompartment instances are equal
        /// </summary>
        /// <param name="other">Instance of IotCompartment to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IotCompartment other) {
            // A null argument is never equal. The same reference, or two null lists or strings,
            // counts as equal field by field.
            if (other == null)
                return false;

            // Child lists are compared element by element in order. Nested compartments therefore
            // compare recursively, and reordering components makes two instances unequal.
            return
                (Compartments == other.Compartments ||
                 Compartments != null && other.Compartments != null &&
                 Compartments.SequenceEqual(other.Compartments)
                ) &&
                (Components == other.Components ||
                 Components != null && other.Components != null &&
                 Components.SequenceEqual(other.Components)
                ) &&
                (Id == other.Id ||
                 Id != null &&
                 Id.Equals(other.Id)
                ) &&
                (Label == other.Label ||
                 Label != null &&
                 Label.Equals(other.Label)
                );
        }

        /// <summary>
        ///     To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            // No rules are enforced: every instance validates with no results, including one whose
            // fields are all null.
            yield break;
        }

        /// <summary>
        ///     Get the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public virtual string ToJson() {
            // Serializes the whole tree, nested compartments and components included, as indented
            // JSON. Null properties are handled by the serializer's settings for data members.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
