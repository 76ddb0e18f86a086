/*
 * Data contracts for the service's message list. IpClientMessageResponse derives from List, so a
 * JSON array of messages binds straight to it. Each entry's fields are optional. For the nullable
 * DateTime and DeletableByUser, a missing field reads as null, which is kept apart from a real
 * value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IPClient.Model {
    /// <summary>
    ///     The messages (news) of the service.
    /// </summary>
    public class IpClientMessageResponse : List<IpClientMessageResponseInner> {
    }

    [DataContract]
    public class IpClientMessageResponseInner {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "dateTime", EmitDefaultValue = false)]
        public DateTime? DateTime { get; set; }

        [DataMember(Name = "title", EmitDefaultValue = false)]
        public string Title { get; set; }

        [DataMember(Name = "type", EmitDefaultValue = false)]
        public string Type { get; set; }

        [DataMember(Name = "text", EmitDefaultValue = false)]
        public string Text { get; set; }

        [DataMember(Name = "picturePath", EmitDefaultValue = false)]
        public string PicturePath { get; set; }

        [DataMember(Name = "mediaPath", EmitDefaultValue = false)]
        public string MediaPath { get; set; }

        /// <summary>
        /// For a bool? the default is null, not false, so EmitDefaultValue = false leaves out only
        /// a null; an explicit false is still written.
        /// </summary>
        [DataMember(Name = "deletableByUser", EmitDefaultValue = false)]
        public bool? DeletableByUser { get; set; }
    }
}
