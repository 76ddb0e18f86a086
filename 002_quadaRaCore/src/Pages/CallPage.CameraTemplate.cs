/*
 * Provides CallPage with a static helper that builds a DataTemplate producing camera view cells.
 */
using Acr.UserDialogs;
using MvvmCross;
using quadaRa.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quadaRa.Core.Pages
{
    public partial class CallPage : BaseContentPage<CallPage, CallViewModel>
    {
        private static DataTemplate CreateCameraTemplate()
        {
            // The lambda runs on each instantiation, giving every templated item its own
            // CameraViewCell.
            return new DataTemplate(() =>
            {
                var view = new Views.CameraViewCell();

                return view;
            });
        }
    }
}
