/*
 * Zero-based steps of the packet box tutorial pages.
 */
namespace quadaRa.Core.Pages
{
    public enum PacketBoxTutorialPageStep
    {
        One = 0,
        Two = 1,
        Three = 2
    }
}
