/*
 * Code-behind for a compiled XAML page, typed through its generic base with itself and its view
 * model class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DelivererDetailPinExplanationPage : BaseContentPage<DelivererDetailPinExplanationPage, ViewModels.DelivererDetailPinExplanationViewModel>
    {
        public DelivererDetailPinExplanationPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
