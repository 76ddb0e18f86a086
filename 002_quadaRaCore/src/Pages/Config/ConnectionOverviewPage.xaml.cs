using Xamarin.Forms.Xaml;

using quadaRa.Core.ViewModels.Config;

// ReSharper disable once CheckNamespace - Required for XAML to work
namespace quadaRa.Core.Pages.Config {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionOverviewPage : BaseContentPage<ConnectionOverviewPage, ConnectionOverviewViewModel> {
        /// <summary>
        /// Base type arguments must match the XAML x:TypeArguments.
        /// </summary>
        public ConnectionOverviewPage() {
            // Builds the compiled XAML layout; none of the markup exists before this.
            InitializeComponent();
        }
    }
}
