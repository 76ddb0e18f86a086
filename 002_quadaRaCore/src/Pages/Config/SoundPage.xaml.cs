/*
 * Sound settings page, typed to SoundViewModel through the generic BaseContentPage base.
 */
using quadaRa.Core.ViewModels.Config;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundPage : BaseContentPage<SoundPage, SoundViewModel>
    {
        public SoundPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
