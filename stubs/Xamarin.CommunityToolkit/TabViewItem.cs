// Stand-in for Xamarin.CommunityToolkit's TabViewItem: one header of a TabView. Its control
// template binds the Current* properties, which follow IsSelected.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class TabViewItem : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem));

        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(TabViewItem));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default,
                propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());

        public static readonly BindableProperty TextColorSelectedProperty =
            BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default,
                propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(TabViewItem),
                propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());

        public static readonly BindableProperty IconSelectedProperty =
            BindableProperty.Create(nameof(IconSelected), typeof(ImageSource), typeof(TabViewItem),
                propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());

        /// <summary>
        /// Two-way, so that the tab view's selection does not remove a binding the app puts here.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());

        private static readonly BindablePropertyKey CurrentTextColorPropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentTextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        private static readonly BindablePropertyKey CurrentIconPropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentIcon), typeof(ImageSource), typeof(TabViewItem), null);

        /// <summary>
        /// This stub never sets CurrentFontSize or CurrentFontFamily, so they stay 12 and null
        /// whether or not the item is selected. The toolkit's TabViewItem derives them from its
        /// font properties and the selection.
        /// </summary>
        private static readonly BindablePropertyKey CurrentFontSizePropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentFontSize), typeof(double), typeof(TabViewItem), 12d);

        private static readonly BindablePropertyKey CurrentFontFamilyPropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentFontFamily), typeof(string), typeof(TabViewItem), null);

        public static readonly BindableProperty CurrentTextColorProperty = CurrentTextColorPropertyKey.BindableProperty;
        public static readonly BindableProperty CurrentIconProperty = CurrentIconPropertyKey.BindableProperty;
        public static readonly BindableProperty CurrentFontSizeProperty = CurrentFontSizePropertyKey.BindableProperty;
        public static readonly BindableProperty CurrentFontFamilyProperty = CurrentFontFamilyPropertyKey.BindableProperty;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TextColorSelected
        {
            get => (Color)GetValue(TextColorSelectedProperty);
            set => SetValue(TextColorSelectedProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ImageSource IconSelected
        {
            get => (ImageSource)GetValue(IconSelectedProperty);
            set => SetValue(IconSelectedProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public Color CurrentTextColor => (Color)GetValue(CurrentTextColorProperty);
        public ImageSource CurrentIcon => (ImageSource)GetValue(CurrentIconProperty);
        public double CurrentFontSize => (double)GetValue(CurrentFontSizeProperty);
        public string CurrentFontFamily => (string)GetValue(CurrentFontFamilyProperty);

        /// <summary>
        /// A selected item shows its selected colour and icon, where it has them.
        /// </summary>
        private void UpdateCurrent()
        {
            var selected = IsSelected;
            SetValue(CurrentTextColorPropertyKey,
                selected && TextColorSelected != Color.Default ? TextColorSelected : TextColor);
            SetValue(CurrentIconPropertyKey, selected && IconSelected != null ? IconSelected : Icon);
        }
    }
}
