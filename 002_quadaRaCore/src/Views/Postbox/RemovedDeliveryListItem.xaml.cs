/*
 * A list cell for a removed delivery that exposes one bindable delivery item view model for its
 * compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Models;
using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.Views.Postbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemovedDeliveryListItem : ViewCell
    {
        /// <summary>
        /// Registered under the name ShipmentWithDeliverer, so XAML bindings and the wrapper below
        /// share one value store.
        /// </summary>
        public static readonly BindableProperty ShipmentsWithProviderProperty =
            BindableProperty.Create(
                propertyName: nameof(ShipmentWithDeliverer),
                returnType: typeof(DeliveryItemViewModel),
                declaringType: typeof(PackageListItem));

        public DeliveryItemViewModel ShipmentWithDeliverer
        {
            // Reads from the bindable store, so values set through a binding appear here.
            get => (DeliveryItemViewModel)GetValue(ShipmentsWithProviderProperty);
            set => SetValue(ShipmentsWithProviderProperty, value);
        }

        public RemovedDeliveryListItem()
        {
            // Builds the controls defined in XAML, which must exist before the cell shows
            // anything.
            InitializeComponent();
        }
    }
}
