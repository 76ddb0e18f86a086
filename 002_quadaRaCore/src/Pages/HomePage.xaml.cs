/*
 * Home tab page that shrinks event list rows on narrow screens when built, and keeps the filter
 * switch in step with the view model's filter whenever the binding context changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : BaseTabContentPage<HomePage, HomeViewModel>
    {
        public HomePage()
        {
            try
            {
                InitializeComponent();

                // The service comes from the MvvmCross container, so it must be registered before
                // this page is constructed.
                IDeviceInfoService deviceInfoService = MvvmCross.Mvx.IoCProvider.Resolve<IDeviceInfoService>();
                if (deviceInfoService.IsNarrowScreen)
                {
                    EventListView.RowHeight = 110;
                }
            }
            catch (Exception ex)
            {
                ILogger logger = MvvmCross.Mvx.IoCProvider.Resolve<ILogger>();
                logger.LogException(ex, LogLevel.Error, LogCategory.Other);
                // A bare throw rethrows the original exception after logging, so construction
                // still fails with its stack trace intact.
                throw;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The update is skipped unless the context is a HomeViewModel and both the view model
            // and the switch exist. Unseen selects Right, and any other filter value selects Left.
            if (DataContext is HomeViewModel && ViewModel != null && FilterSwitch != null)
            {
                // update filter switch state
                FilterSwitch.CurrentSelection = ViewModel.Filter.Value == quadaRa.Core.ViewModels.Items.FilterMask.Unseen ? SwitchButtonSelection.Right : SwitchButtonSelection.Left;
            }
        }
    }
}
