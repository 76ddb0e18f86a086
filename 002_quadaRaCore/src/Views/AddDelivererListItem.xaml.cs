/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDelivererListItem : ViewCell
    {
        public AddDelivererListItem()
        {
            // Builds the cell's content from XAML; the elements do not exist before this runs.
            InitializeComponent();
        }
    }
}
