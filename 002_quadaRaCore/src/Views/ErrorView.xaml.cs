/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorView : ContentView
	{
		public ErrorView()
		{
			// Builds the controls declared in the XAML before anything uses them.
			InitializeComponent();
		}
	}
}
