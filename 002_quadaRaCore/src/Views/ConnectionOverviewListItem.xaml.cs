/*
 * Code-behind for a Xamarin.Forms list cell whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views {
    public partial class ConnectionOverviewListItem : ViewCell {
        public ConnectionOverviewListItem() {
            // Builds the cell's controls from the XAML; must run before they are used.
            InitializeComponent();
        }
    }
}
