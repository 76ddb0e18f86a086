/*
 * Code-behind for a XAML page tied to GatewaySearchViewModel; the constructor loads the compiled
 * XAML and, if that throws, logs the exception through the logger resolved from the MvvmCross
 * container.
 */
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels.AccountManagement;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySearchPage : BaseContentPage<GatewaySearchPage, GatewaySearchViewModel>
    {
        public GatewaySearchPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The exception is swallowed after logging, so construction still succeeds but the
                // page may lack its XAML-defined controls.
                MvvmCross.Mvx.IoCProvider.Resolve<ILogger>().LogException(
                    ex, ".ctor",
                    "Pages/AccountManagement/GatewaySearchPage.xaml.cs", 19,
                    LogLevel.Error, LogCategory.Other);
            }
        }
    }
}
