using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IPClient.Model {
    /// <summary>
    ///     The cameras of the door stations.
    /// </summary>
    public class CameraResponse : List<CameraResponseInner> {
    }

    [DataContract]
    public class CameraResponseInner {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    /// <summary>
    ///     Selects the camera whose picture the calls and the door view show.
    /// </summary>
    [DataContract]
    public class ActivateCameraRequest {
        [JsonConstructor]
        public ActivateCameraRequest(string id = null) {
            Id = id;
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }
    }
}
