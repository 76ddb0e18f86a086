/*
 * Declares sending one payload of bytes through an RTP sender.
 */
namespace quadaRa.Core.Services.Rtp
{
    public interface IRtpSender
    {
        void Send(byte[] data);
    }
}
