/*
 * Xamarin.Forms page code-behind, typed by its base class to DemoModeStartViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages
{
    public partial class DemoModeStartPage : BaseContentPage<DemoModeStartPage, DemoModeStartViewModel>
    {
        public DemoModeStartPage()
        {
            // Loads the XAML markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
