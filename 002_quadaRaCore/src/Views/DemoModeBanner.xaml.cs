/*
 * A content view whose only code loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DemoModeBanner : ContentView {
		public DemoModeBanner() {
			InitializeComponent();
		}
	}
}
