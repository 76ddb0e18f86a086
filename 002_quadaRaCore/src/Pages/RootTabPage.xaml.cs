/*
 * Code-behind for a XAML-compiled tab page that exposes its tab control to the base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootTabPage : BaseRootTabPage
    {
        public RootTabPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns TabsView, declared in the page's XAML markup.
        /// </summary>
        protected override Xamarin.CommunityToolkit.UI.Views.TabView TabView => TabsView;
    }
}
