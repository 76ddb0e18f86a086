/*
 * Code-behind for a compiled XAML page whose base class pairs it with AddDelivererViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    /// <inheritdoc />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDelivererPage : BaseContentPage<AddDelivererPage, quadaRa.Core.ViewModels.AddDelivererViewModel>
    {
        #region Ctor

        public AddDelivererPage()
        {
            // Builds the controls declared in this page's XAML and sets its named-element fields.
            InitializeComponent();
        }

        #endregion
    }
}
