/*
 * Builds a data template for the landscape call page whose cells are CameraViewCell instances.
 */
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallPageLandscape : BaseContentPage<CallPageLandscape, CallViewModel>
    {
        private DataTemplate CreateCameraTemplate()
        {
            // The factory lambda runs whenever content is created, so each item gets its own new
            // CameraViewCell.
            return new DataTemplate(() => new CameraViewCell());
        }
    }
}
