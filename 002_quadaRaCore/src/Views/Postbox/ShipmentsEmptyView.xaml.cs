/*
 * Code-behind for a StackLayout whose content comes from its XAML, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views.Postbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShipmentsEmptyView : StackLayout
    {
        public ShipmentsEmptyView()
        {
            // Loads the children declared in the XAML markup; without this call the layout shows
            // nothing.
            InitializeComponent();
        }
    }
}
