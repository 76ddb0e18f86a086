/*
 * A Xamarin.Forms list cell whose XAML layout shows one DeliveryItemViewModel, which it takes in
 * through a bindable property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.Views.Postbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageListItem : ViewCell
    {

        #region Properties
        /// <summary>
        /// Registered under the name of the wrapper property below, with a null default and one-way
        /// binding.
        /// </summary>
        public static readonly BindableProperty ShipmentsWithProviderProperty =
            BindableProperty.Create("ShipmentWithDeliverer", typeof(DeliveryItemViewModel), typeof(PackageListItem), null, BindingMode.OneWay);

        public DeliveryItemViewModel ShipmentWithDeliverer
        {
            get => (DeliveryItemViewModel)GetValue(ShipmentsWithProviderProperty);
            set => SetValue(ShipmentsWithProviderProperty, value);
        }

        #endregion // Properties

        public PackageListItem()
        {
            // Builds the compiled XAML layout.
            InitializeComponent();
        }
    }
}
