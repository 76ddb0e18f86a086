/*
 * A list row cell built from compiled XAML that exposes a bindable Deliverer, so a list template
 * can bind each row's deliverer into it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Models.Postbox;

namespace quadaRa.Core.Views.Postbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DelivererListItem : ViewCell
    {
        public DelivererListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null and binds one way, so source changes update the cell but not the
        /// reverse.
        /// </summary>
        public static readonly BindableProperty DelivererProperty = BindableProperty.Create("Deliverer", typeof(Deliverer), typeof(DelivererListItem), null, BindingMode.OneWay);
        public Deliverer Deliverer
        {
            get => (Deliverer)GetValue(DelivererProperty);
            set => SetValue(DelivererProperty, value);
        }
    }
}
