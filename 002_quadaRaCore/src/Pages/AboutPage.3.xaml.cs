/*
 * Code-behind for a XAML-compiled page whose generic base is typed with itself and AboutViewModel.
 */
using quadaRa.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : BaseContentPage<AboutPage, AboutViewModel>
	{
		public AboutPage()
		{
			// Builds the controls declared in the page's XAML; without this call the page shows
			// nothing.
			InitializeComponent();
		}
	}
}
