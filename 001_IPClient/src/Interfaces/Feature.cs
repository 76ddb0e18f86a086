/*
 * Lists five device capabilities, implicitly numbered 0 to 4, plus alias names bound to those same
 * values. Because of the aliases, several spellings parse to one capability and compare equal with
 * ==.
 */
namespace IPClient.Interfaces
{
    public enum Feature
    {
        /// <summary>
        /// Implicit values follow declaration order: 0 here, rising to 4 for SmartHomeAvailable.
        /// </summary>
        DoorOpenerInDoorSpy,
        DoorSpyAvailable,
        SipCallsAvailable,
        PacketBoxAvailable,
        SmartHomeAvailable,

        // The names the callers use for the same five capabilities.
        OpenDoorInDoorspy = DoorOpenerInDoorSpy, DoorOpening = DoorOpenerInDoorSpy, DoorOpen = DoorOpenerInDoorSpy,
        Doorspy = DoorSpyAvailable, DoorSpy = DoorSpyAvailable,
        /// <summary>
        /// Aliases share their base value, so Enum.Parse("FeatureSipC") gives 2, which equals
        /// SipCallsAvailable. ToString on such a value may return any of its names.
        /// </summary>
        AudioAndVideo = SipCallsAvailable, FeatureIntercom = SipCallsAvailable, FeatureSipC = SipCallsAvailable,
        FeatureSipD = SipCallsAvailable, DoorCall = SipCallsAvailable, Call = SipCallsAvailable,
        Sip = SipCallsAvailable, Webrtc = SipCallsAvailable, Package = SipCallsAvailable,
        Parcelbox = PacketBoxAvailable, FeaturePaketbox = PacketBoxAvailable, PacketBox = PacketBoxAvailable,
        Delivery = PacketBoxAvailable, CameraStream = PacketBoxAvailable,
        SmartHome = SmartHomeAvailable, FeatureAlarmPanel = SmartHomeAvailable, MyHomeDevices = SmartHomeAvailable
    }
}
