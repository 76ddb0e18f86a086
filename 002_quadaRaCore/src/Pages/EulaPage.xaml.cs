/*
 * Shows a license HTML file from the app's assets in a web view and turns its link clicks into
 * actions. Services come from the MvvmCross container in the constructor, and the view is wired up
 * once a view model is bound.
 */
using System;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Resources;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    using Xamarin.Essentials;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaPage
    {
        private readonly IFileAccess _fileAccess;
        private string _eulaUrl;

        public EulaPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A XAML load failure is logged instead of rethrown, so construction still goes
                // on.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(ex);
            }

            _fileAccess = Mvx.IoCProvider.Resolve<IFileAccess>();
        }

        // We only expect BindingContext to change when using MvvmCross.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var eulaVm = ViewModel;
            if (eulaVm == null)
            {
                return;
            }

            // The asset path is the Content folder joined with the file name the view model
            // supplies.
            _eulaUrl = _fileAccess.GetAssetFilePath($"Content/{eulaVm.EulaHtml}");

            webContent.Source = new UrlWebViewSource
                {
                    BindingContext = BindingContext,
                    Url = _eulaUrl,
                };

            webContent.Navigating += (sender, e) =>
            {
                // Loading the license file itself is allowed to proceed, matched by URL suffix.
                if (e.Url.EndsWith(eulaVm.EulaHtml, StringComparison.Ordinal))
                {
                    return;
                }

                // A link ending in this marker runs the accept command instead of navigating.
                if (e.Url.EndsWith("meltenex-key", StringComparison.Ordinal))
                {
                    eulaVm.OkayCommand.Execute(null);
                    e.Cancel = true;
                    return;
                }

                // Any other link is cancelled in the web view and handed to the view model to
                // open.
                e.Cancel = true;

                ViewModel.OpenUri(new Uri(e.Url));
            };
        }
    }
}
