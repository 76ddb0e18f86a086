/*
 * Builds the common smart-home row in the constructor: a grid with the icon, the title and an
 * optional control supplied by the derived cell. Title and Icon are bindable properties of the
 * cell itself. The inner Image and Label bind to them with the cell as source, not to the
 * BindingContext.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views.Cells.SmartHome
{
    /// <summary>
    /// Row shared by the smart-home cells: icon and title, then the control each cell adds on the
    /// right (if any). The cell's properties are bound from the item by the templates in App.xaml.
    /// </summary>
    public abstract class SmartHomeBaseCell : ViewCell
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SmartHomeBaseCell));

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(SmartHomeBaseCell));

        protected SmartHomeBaseCell(View control)
        {
            var icon = new Image { WidthRequest = 28, HeightRequest = 28, VerticalOptions = LayoutOptions.Center };
            // With the cell as binding source, whatever the template binds to Icon on the cell
            // shows up in the image.
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));

            var title = new Label { FontSize = 17, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            // The first column sizes to the icon and the last to the control. The star-sized
            // middle column takes the rest of the width, so long titles are cut off with tail
            // truncation.
            var grid = new Grid
            {
                Padding = new Thickness(15, 0),
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // A dynamic resource lets the background follow a change of the BackgroundBaseColor
            // resource at run time.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundBaseColor");
            grid.Children.Add(icon, 0, 0);
            grid.Children.Add(title, 1, 0);
            // With a null control the third, auto-sized column stays empty and takes no width.
            if (control != null)
            {
                control.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(control, 2, 0);
            }

            View = grid;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
