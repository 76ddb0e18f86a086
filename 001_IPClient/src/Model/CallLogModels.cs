using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IPClient.Model {
    /// <summary>
    ///     One page of the call log, newest first.
    /// </summary>
    public class CallLogResponse : List<CallLogResponseInner> {
    }

    /// <summary>
    ///     A call of the call log.
    /// </summary>
    [DataContract]
    public class CallLogResponseInner {
        /// <summary>
        ///     Whether the call has been viewed.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum {
            [EnumMember(Value = "OK")] OK = 1,
            [EnumMember(Value = "VIEWED")] VIEWED = 2
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }

        [DataMember(Name = "dateTime", EmitDefaultValue = false)]
        public DateTime? DateTime { get; set; }

        [DataMember(Name = "status", EmitDefaultValue = false)]
        public StatusEnum Status { get; set; }

        [DataMember(Name = "picturePath", EmitDefaultValue = false)]
        public string PicturePath { get; set; }

        [DataMember(Name = "mediaPath", EmitDefaultValue = false)]
        public string MediaPath { get; set; }

        /// <summary>
        ///     Address of the door station that called.
        /// </summary>
        [DataMember(Name = "address", EmitDefaultValue = false)]
        public string Address { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "info", EmitDefaultValue = false)]
        public string Info { get; set; }

        [DataMember(Name = "acceptedBy", EmitDefaultValue = false)]
        public string AcceptedBy { get; set; }
    }

    /// <summary>
    ///     Deletes one call from the call log.
    /// </summary>
    [DataContract]
    public class CallLogDeleteRequest {
        [JsonConstructor]
        public CallLogDeleteRequest(int? id = null) {
            Id = id;
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }
    }

    /// <summary>
    ///     Sets the status of one call of the call log.
    /// </summary>
    [DataContract]
    public class CallLogUpdateRequest {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum {
            [EnumMember(Value = "VIEWED")] Viewed = 1
        }

        [JsonConstructor]
        public CallLogUpdateRequest(int? id = null, StatusEnum? status = null) {
            Id = id;
            Status = status;
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }

        [DataMember(Name = "status", EmitDefaultValue = false)]
        public StatusEnum? Status { get; set; }
    }
}
