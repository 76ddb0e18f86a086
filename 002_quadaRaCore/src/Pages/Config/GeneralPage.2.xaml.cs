using quadaRa.Core.ViewModels.Config;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralPage : BaseContentPage<GeneralPage, GeneralViewModel>
    {
    }
}
