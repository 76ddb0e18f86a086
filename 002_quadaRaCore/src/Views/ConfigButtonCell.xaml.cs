/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigButtonCell : ViewCell
    {
        public ConfigButtonCell()
        {
            // Builds the XAML-defined views, whose named fields stay null until this runs.
            InitializeComponent();
        }
    }
}
