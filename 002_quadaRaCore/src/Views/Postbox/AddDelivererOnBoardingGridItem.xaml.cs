/*
 * A reusable Xamarin.Forms view whose deliverer icon source and name are one-way bindable
 * properties, so a parent can bind them while InitializeComponent loads the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views.Postbox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddDelivererOnBoardingGridItem : ContentView
	{
		/// <summary>
		/// The default is null, and OneWay bindings push source changes into this view but not
		/// back.
		/// </summary>
		public static readonly BindableProperty DelivererIconSourceProperty =
			BindableProperty.Create(nameof(DelivererIconSource), typeof(string), typeof(AddDelivererOnBoardingGridItem), null, BindingMode.OneWay);

		public static readonly BindableProperty DelivererNameProperty =
			BindableProperty.Create(nameof(DelivererName), typeof(string), typeof(AddDelivererOnBoardingGridItem), null, BindingMode.OneWay);

		public AddDelivererOnBoardingGridItem()
		{
			InitializeComponent();
		}

		public string DelivererIconSource
		{
			// These accessors go through the bindable store, so bindings and direct assignments
			// share one value.
			get => (string)GetValue(DelivererIconSourceProperty);
			set => SetValue(DelivererIconSourceProperty, value);
		}

		public string DelivererName
		{
			get => (string)GetValue(DelivererNameProperty);
			set => SetValue(DelivererNameProperty, value);
		}
	}
}
