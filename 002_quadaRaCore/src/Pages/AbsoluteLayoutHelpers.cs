/*
 * Extension method that sets a view's AbsoluteLayout bounds and flags together.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Pages
{
    public static class AbsoluteLayoutHelpers
    {
        public static void ALayout(this BindableObject view, double x, double y, double width, double height, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
        {
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(x, y, width, height));
            // Flags default to None, so all four values are read as absolute units.
            AbsoluteLayout.SetLayoutFlags(view, flags);
        }
    }
}
