/*
 * Page code-behind for CallDetailViewModel that loads its compiled XAML and logs, instead of
 * rethrowing, any failure while loading.
 */
using MvvmCross;
using MvvmCross.Forms.Views;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallDetailPage : BaseContentPage<CallDetailPage, CallDetailViewModel>
    {
        public CallDetailPage()
        {
            try
            {
                InitializeComponent();
            }
            catch(System.Exception exception)
            {
                // The logger is resolved only on failure, and construction still completes,
                // possibly leaving the page without its content.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(exception);
            }
        }
    }
}
