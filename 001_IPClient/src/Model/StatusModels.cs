/*
 * Wire models of the gateway's status answers: identity and version, reachability, features, door
 * stations, push registration, and the generic outcome of an action. Every property is nullable
 * and marked EmitDefaultValue = false. A field the gateway leaves out therefore reads as null, and
 * a null is not written back. Callers have to treat null as "not reported", separate from false or
 * empty. DoorstationResponse derives from List, so a JSON array binds to it directly, and its
 * entries can be handed on as IDoorstationData.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IPClient.Interfaces;

namespace IPClient.Model {
    /// <summary>
    ///     Identity and version of the gateway.
    /// </summary>
    [DataContract]
    public class StatusResponse {
        [DataMember(Name = "deviceId", EmitDefaultValue = false)]
        public string DeviceId { get; set; }

        [DataMember(Name = "deviceName", EmitDefaultValue = false)]
        public string DeviceName { get; set; }

        [DataMember(Name = "deviceType", EmitDefaultValue = false)]
        public string DeviceType { get; set; }

        /// <summary>
        /// Kept as the string the gateway sends; any parsing into a version number happens
        /// elsewhere.
        /// </summary>
        [DataMember(Name = "softwareVersion", EmitDefaultValue = false)]
        public string SoftwareVersion { get; set; }

        [DataMember(Name = "externalAddress", EmitDefaultValue = false)]
        public string ExternalAddress { get; set; }

        [DataMember(Name = "macAddress", EmitDefaultValue = false)]
        public string MacAddress { get; set; }

        [DataMember(Name = "unitId", EmitDefaultValue = false)]
        public string UnitId { get; set; }

        /// <summary>
        /// Null when the gateway sends no demoMode field; only true marks demo mode.
        /// </summary>
        [DataMember(Name = "demoMode", EmitDefaultValue = false)]
        public bool? DemoMode { get; set; }
    }

    /// <summary>
    ///     Reachability of the gateway device and of its web service.
    /// </summary>
    [DataContract]
    public class IpClientStatusResponse {
        /// <summary>
        /// The device and its web service are reported separately, each wrapped in its own object
        /// with one Reachable flag.
        /// </summary>
        [DataMember(Name = "device", EmitDefaultValue = false)]
        public IpClientStatusResponseReachability Device { get; set; }

        [DataMember(Name = "webService", EmitDefaultValue = false)]
        public IpClientStatusResponseReachability WebService { get; set; }
    }

    /// <summary>
    /// Mirrors a nested JSON object such as {"reachable": true}, not a bare boolean.
    /// </summary>
    [DataContract]
    public class IpClientStatusResponseReachability {
        /// <summary>
        /// Absent means unknown; a check such as Reachable == true counts null as not reachable.
        /// </summary>
        [DataMember(Name = "reachable", EmitDefaultValue = false)]
        public bool? Reachable { get; set; }
    }

    /// <summary>
    ///     The capabilities of the gateway; older gateways send none of them.
    /// </summary>
    [DataContract]
    public class FeatureResponse {
        /// <summary>
        /// Each feature flag is null when the gateway does not report it. Code that checks for a
        /// feature has to decide how null counts, for example by testing == true.
        /// </summary>
        [DataMember(Name = "sipCalls", EmitDefaultValue = false)]
        public bool? SipCalls { get; set; }

        [DataMember(Name = "doorSpy", EmitDefaultValue = false)]
        public bool? DoorSpy { get; set; }

        [DataMember(Name = "doorOpenerInDoorSpy", EmitDefaultValue = false)]
        public bool? DoorOpenerInDoorSpy { get; set; }

        [DataMember(Name = "packetBox", EmitDefaultValue = false)]
        public bool? PacketBox { get; set; }
    }

    /// <summary>
    ///     The door stations of the gateway.
    /// </summary>
    public class DoorstationResponse : List<DoorstationResponseInner> {
    }

    /// <summary>
    /// Name and Address satisfy IDoorstationData, so callers can use the parsed entries through
    /// that interface.
    /// </summary>
    [DataContract]
    public class DoorstationResponseInner : IDoorstationData {
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "address", EmitDefaultValue = false)]
        public string Address { get; set; }
    }

    /// <summary>
    ///     What the gateway holds of this device's push registration (see NotificationInfoRequest).
    /// </summary>
    [DataContract]
    public class NotificationStatusReponse {
        /// <summary>
        /// DeviceKey and DeviceKeyVoip are two separate keys; either can be null on its own.
        /// </summary>
        [DataMember(Name = "deviceKey", EmitDefaultValue = false)]
        public string DeviceKey { get; set; }

        [DataMember(Name = "deviceKeyVoip", EmitDefaultValue = false)]
        public string DeviceKeyVoip { get; set; }

        [DataMember(Name = "floorBellSound", EmitDefaultValue = false)]
        public string FloorBellSound { get; set; }

        [DataMember(Name = "notificationProvider", EmitDefaultValue = false)]
        public string NotificationProvider { get; set; }
    }

    /// <summary>
    ///     Outcome of an action; ErrorMessage tells why it failed.
    /// </summary>
    [DataContract]
    public class SuccessResponse {
        /// <summary>
        /// A missing success field leaves this null, which is not the same as false; ErrorMessage
        /// may be null as well.
        /// </summary>
        [DataMember(Name = "success", EmitDefaultValue = false)]
        public bool? Success { get; set; }

        [DataMember(Name = "errorMessage", EmitDefaultValue = false)]
        public string ErrorMessage { get; set; }
    }
}
