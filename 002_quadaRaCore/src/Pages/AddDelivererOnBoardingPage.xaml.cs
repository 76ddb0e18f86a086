/*
 * Code-behind for an onboarding page that forwards every selection change in its provider list to
 * the view model as a list of ShippingProviderWithStatus items.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Models.Postbox;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDelivererOnBoardingPage : BaseContentPage<AddDelivererOnBoardingPage, ViewModels.AddDelivererOnBoardingViewModel>
    {
        public AddDelivererOnBoardingPage()
        {
            InitializeComponent();
        }
        
        private void OnProvidersSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedItems(e.CurrentSelection);
        }

        private void UpdateSelectedItems(IEnumerable<object> current)
        {
            // Cast throws InvalidCastException if any selected item is not a
            // ShippingProviderWithStatus, and the whole current selection is passed on, not just
            // the changed items.
            var items = current.Cast<ShippingProviderWithStatus>().ToList();
            // When ViewModel is null, the selection change is silently dropped.
            ViewModel?.ToggleSelectedShippingProviderOnTap(items);
        }
    }
}
