/*
 * XAML-compiled page code-behind, tied by type to DoorbellViewModel through the generic base.
 */
using quadaRa.Core.ViewModels.Config;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoorbellPage : BaseContentPage<DoorbellPage, DoorbellViewModel>
    {
        public DoorbellPage()
        {
            // Builds the XAML-declared controls; without it they stay null.
            InitializeComponent();
        }
    }
}
