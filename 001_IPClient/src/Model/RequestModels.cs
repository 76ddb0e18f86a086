using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IPClient.Model {
    /// <summary>
    ///     Asks the gateway to send the early media of a ringing call to this address.
    /// </summary>
    [DataContract]
    public class EarlyMediaRequest {
        [JsonConstructor]
        public EarlyMediaRequest(string ip = null, int? port = null) {
            Ip = ip;
            Port = port;
        }

        [DataMember(Name = "ip", EmitDefaultValue = false)]
        public string Ip { get; set; }

        [DataMember(Name = "port", EmitDefaultValue = false)]
        public int? Port { get; set; }
    }

    /// <summary>
    ///     Asks the demo gateway to ring after the delay (seconds).
    /// </summary>
    [DataContract]
    public class RequestCallRequest {
        [JsonConstructor]
        public RequestCallRequest(int? delay = null) {
            Delay = delay;
        }

        [DataMember(Name = "delay", EmitDefaultValue = false)]
        public int? Delay { get; set; }
    }

    /// <summary>
    ///     Creates a demo account for this installation.
    /// </summary>
    [DataContract]
    public class CreateAccountRequest {
        [JsonConstructor]
        public CreateAccountRequest(string guid = null) {
            Guid = guid;
        }

        [DataMember(Name = "guid", EmitDefaultValue = false)]
        public string Guid { get; set; }
    }

    [DataContract]
    public class CreateAccountResponse {
        [DataMember(Name = "userName", EmitDefaultValue = false)]
        public string UserName { get; set; }

        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }
    }

    /// <summary>
    ///     Tells the gateway that the push of a call has arrived.
    /// </summary>
    [DataContract]
    public class NotificationReceivedRequest {
        [JsonConstructor]
        public NotificationReceivedRequest(string callGuid = null) {
            CallGuid = callGuid;
        }

        [DataMember(Name = "callGuid", EmitDefaultValue = false)]
        public string CallGuid { get; set; }
    }
}
