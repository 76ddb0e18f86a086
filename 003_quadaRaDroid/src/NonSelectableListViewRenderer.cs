/*
 * Registers the Android renderer for NonSelectableListView. It adds nothing to ListViewRenderer,
 * so the list behaves exactly like a standard list view.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TextAlignment = Xamarin.Forms.TextAlignment;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(quadaRa.Core.Views.NonSelectableListView), typeof(quadaRa.Droid.NonSelectableListViewRenderer))]

namespace quadaRa.Droid
{
    public class NonSelectableListViewRenderer : ListViewRenderer
    {
        /// <summary>
        /// Passes the context straight to the base renderer.
        /// </summary>
        public NonSelectableListViewRenderer(Context ctx) : base(ctx)
        {
        }
    }
}
