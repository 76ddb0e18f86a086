/*
 * Code-behind for a compiled XAML page whose generic base takes this page type and
 * ConfigViewModel.
 */
using quadaRa.Core.ViewModels.Config;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : BaseContentPage<ConfigPage, ConfigViewModel>
    {
        public ConfigPage()
        {
            // Builds the XAML-defined controls; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
