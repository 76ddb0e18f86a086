/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayViewCell : ViewCell
    {
        public GatewayViewCell()
        {
            // Builds the cell's XAML-defined contents; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
