/*
 * Code-behind for a XAML page tied to RemovedDeliveriesViewModel through its generic base page; it
 * only loads its markup.
 */
using Acr.UserDialogs;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using quadaRa.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemovedDeliveriesPage : BaseContentPage<RemovedDeliveriesPage, RemovedDeliveriesViewModel>
    {
        public RemovedDeliveriesPage()
		{
			// Builds the page's compiled XAML content, which must happen before any named elements
			// are used.
			InitializeComponent();
		}
    }
}
