/*
 * Xamarin.Forms page with XAML compiled at build time, typed through BaseContentPage with
 * MyDeliverersViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDeliverersPage : BaseContentPage<MyDeliverersPage, ViewModels.MyDeliverersViewModel>
    {
        public MyDeliverersPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
