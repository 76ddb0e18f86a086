/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML layout and passes checkbox
 * changes on to its view model.
 */
using quadaRa.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DelivererDetailPage : BaseContentPage<DelivererDetailPage, DelivererDetailViewModel>
    {
        public DelivererDetailPage()
        {
            InitializeComponent();
        }

        void DelivererPinTransmittedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Passes the new checked state; the change is ignored if ViewModel is null.
            ViewModel?.CheckBoxCheckChanged(e.Value);
        }
    }
}
