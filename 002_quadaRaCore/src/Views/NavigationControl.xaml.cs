/*
 * Code-behind for a XAML-compiled content view; its constructor only builds the markup-defined
 * layout.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationControl : ContentView
    {
        public NavigationControl()
        {
            // Creates the child elements declared in the XAML, which don't exist before this call.
            InitializeComponent();
        }
    }
}
