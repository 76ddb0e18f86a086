/*
 * Code-behind for a XAML-compiled page whose base class is given both this page and SoundViewModel
 * as type arguments; it only builds its XAML content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Pages;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Utilities;
using quadaRa.Core;
using quadaRa.Model;

namespace quadaRa.Core.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundPage : BaseContentPage<SoundPage, SoundViewModel>
    {     
        public SoundPage()
        {
            // Builds the controls declared in the page's XAML, so named elements stay null until
            // this call.
            InitializeComponent();
        }
    }
}
