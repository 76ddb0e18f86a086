namespace IPClient.Interfaces
{
    /// <summary>
    /// Capabilities a gateway can report; the client enables matching screens only when present.
    /// </summary>
    public enum Feature
    {
        DoorOpenerInDoorSpy,
        DoorSpyAvailable,
        SipCallsAvailable,
        PacketBoxAvailable,
        SmartHomeAvailable
    }
}
