/*
 * Code-behind for a XAML page, typed to PacketBoxTutorialViewModel through BaseContentPage, with
 * its markup compiled at build time.
 */
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PacketBoxTutorialPage : BaseContentPage<PacketBoxTutorialPage, PacketBoxTutorialViewModel>
    {
        public PacketBoxTutorialPage()
        {
            // Loads the page's XAML content; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
