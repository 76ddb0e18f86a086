/*
 * Code-behind for a compiled XAML page, typed through the generic base with
 * EditConnectionViewModel, adding no logic of its own.
 */
using quadaRa.Core.ViewModels.AccountManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditConnectionPage : BaseContentPage<EditConnectionPage, EditConnectionViewModel>
    {
        public EditConnectionPage()
        {
            // Builds the controls declared in the XAML; named elements stay unset until this
            // returns.
            InitializeComponent();
        }
    }
}
