/*
 * Builds the page from its compiled XAML; if loading the markup throws, the exception is logged
 * through the MvvmCross-resolved logger rather than propagated.
 */
using System;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IPGatewaySearchPage
    {
        public IPGatewaySearchPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // The exception is swallowed, so construction still succeeds and callers get a
                // page whose markup may be only partly loaded.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(
                    e, LogLevel.Error, LogCategory.Other);
            }
        }
    }
}
