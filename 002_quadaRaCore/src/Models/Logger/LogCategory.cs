/*
 * Subsystem tags for log messages, such as SIP, RTP, network, audio and video.
 */
namespace quadaRa.Core.Models.Logger
{
    public enum LogCategory
    {
        LifeCycle,
        Presenter,
        SipInfo,
        SipCall,
        RTPInfo,
        Network,
        PushNotification,
        Audio,
        Video,
        PacketBox,
        Other
    }
}
