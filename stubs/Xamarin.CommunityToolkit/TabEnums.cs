// Stand-in for the Xamarin.CommunityToolkit tab view's placement settings and selection event.
using System;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }

    public enum TabIndicatorPlacement
    {
        Top,
        Bottom
    }

    public class TabSelectionChangedEventArgs : EventArgs
    {
        public TabSelectionChangedEventArgs(int newPosition)
        {
            NewPosition = newPosition;
        }

        public int NewPosition { get; }
    }
}
