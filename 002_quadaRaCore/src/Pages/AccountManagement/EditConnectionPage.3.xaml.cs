using Xamarin.Forms.Xaml;
using quadaRa.Core.Helpers;
using Acr.UserDialogs;
using quadaRa.Core.ViewModels.AccountManagement;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditConnectionPage : BaseContentPage<EditConnectionPage, EditConnectionViewModel>
    {
    }
}
