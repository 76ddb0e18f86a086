/*
 * Loads the landscape tablet XAML layout and gives the base root tab page its TabsView element
 * through the TabView override.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Tablet.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootTabPageLandscape : BaseRootTabPage
    {
        public RootTabPageLandscape()
        {
            InitializeComponent();
        }

        protected override TabView TabView => TabsView;
    }
}
