/*
 * Builds the view templates the app hands to lists and tabs. Each property getter constructs a new
 * template object on every read. The two selectable variants create the ordinary cells and set
 * their IsSelectable bindable property to true before returning them. The tab item template
 * assembles a grid whose children bind, through the templated parent, to properties that the
 * control using the template must expose.
 */
using MvvmCross.Forms.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using quadaRa.Core.Views;

namespace quadaRa.Core
{
    public partial class App : MvxFormsApplication
    {
        internal DataTemplate EscapedCallTemplate => new DataTemplate(() => new EscapedCallViewCell());

        internal DataTemplate NewsTemplate => new DataTemplate(() => new NewsViewCell());

        internal DataTemplate SelectableEscapedCallTemplate => new DataTemplate(() =>
        {
            var cell = new EscapedCallViewCell();
            cell.SetValue(EscapedCallViewCell.IsSelectableProperty, true);
            return cell;
        });

        internal DataTemplate SelectableNewsTemplate => new DataTemplate(() =>
        {
            var cell = new NewsViewCell();
            cell.SetValue(NewsViewCell.IsSelectableProperty, true);
            return cell;
        });

        internal ControlTemplate TabItemTemplate => new ControlTemplate(CreateTabItem);

        /// <summary>
        /// Zero requested height and a transparent background let a slot that requires a template
        /// take no visible room.
        /// </summary>
        internal DataTemplate EmptyTemplate => new DataTemplate(() => new StackLayout
        {
            HeightRequest = 0,
            BackgroundColor = Color.Transparent
        });

        View CreateTabItem()
        {
            // Two auto-height rows put the icon above the label, and zero row spacing keeps them
            // tight.
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 28,
                HeightRequest = 28,
                Margin = new Thickness(0, 4, 0, 0)
            };
            Grid.SetRow(icon, 0);
            icon.SetBinding(Image.SourceProperty, FromTemplatedParent("CurrentIcon"));
            grid.Children.Add(icon);

            var badge = new TabBadgeView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, -5, 0, 0),
                TextColor = Color.White,
                Scale = 0.8,
                BackgroundColor = (Color)Resources["IndicatorRedColor"]
            };
            Grid.SetRow(badge, 0);
            // Spanning both rows lets the badge overlap the icon and the label.
            Grid.SetRowSpan(badge, 2);
            badge.SetBinding(TabBadgeView.TextProperty, FromTemplatedParent("BadgeText"));
            grid.Children.Add(badge);

            var label = new Label { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(label, 1);
            label.SetBinding(Label.TextProperty, FromTemplatedParent("Text"));
            label.SetBinding(Label.FontSizeProperty, FromTemplatedParent("CurrentFontSize"));
            label.SetBinding(Label.FontFamilyProperty, FromTemplatedParent("CurrentFontFamily"));
            label.SetBinding(Label.TextColorProperty, FromTemplatedParent("CurrentTextColor"));
            grid.Children.Add(label);

            return grid;
        }

        /// <summary>
        /// The path resolves against the control the template is applied to, not against its
        /// BindingContext.
        /// </summary>
        static BindingBase FromTemplatedParent(string path)
        {
            return new Binding(path, source: RelativeBindingSource.TemplatedParent);
        }
    }
}
