/*
 * Names the two sides of SwitchButton; Left is its default selection.
 */
namespace quadaRa.Core.Views
{
    public enum SwitchButtonSelection
    {
        Left,
        Right
    }
}
