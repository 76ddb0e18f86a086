/*
 * Code-behind for a compiled-XAML page, typed through BaseContentPage with itself and
 * RequestCallViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Effects;
using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestCallPage : BaseContentPage<RequestCallPage, RequestCallViewModel>
    {
        public RequestCallPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
