// Stand-in for the Octane video player's constants: the player states and the fill modes quadaRa
// uses.
namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    public enum PlayerState
    {
        Idle,
        Initialized,
        Prepared,
        Playing,
        Paused,
        Completed,
        Failed
    }

    public enum FillMode
    {
        ResizeAspect,
        ResizeAspectFill
    }
}
