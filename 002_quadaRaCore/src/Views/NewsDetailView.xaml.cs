/*
 * Code-behind for a content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Markup;

namespace quadaRa.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewsDetailView : ContentView
	{
		public NewsDetailView ()
		{
			// Builds the XAML-declared children; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
