/*
 * Code-behind for a XAML page compiled at build time, typed to its view model through the generic
 * base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.ViewModels.Config;

namespace quadaRa.Core.Pages.Config
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IncomingCallsConfigPage : BaseContentPage<IncomingCallsConfigPage, IncomingCallsConfigViewModel>
    {
		public IncomingCallsConfigPage()
		{
			// Builds the controls declared in XAML, so it must run before they are used.
			InitializeComponent();
		}
    }
}
