/*
 * Builds the About page's view tree in code: a root grid with a navigation bar above a scroll
 * view, which holds a title, store and build version rows, an about text block and three tappable
 * link rows. Colors, styles and the Lang converter are looked up once at the start and passed to
 * the factory helpers below. The version values and the commands bind by property name to the
 * binding context.
 */
using Xamarin.Forms;
using quadaRa.Core.Effects;
using quadaRa.Core.Views;

namespace quadaRa.Core.Pages {

    public partial class AboutPage {
        private const float LabelLetterSpacing = -0.2f;

        private void InitializeComponent() {
            Style = FindResource<Style>("BaseContentPageStyle");

            var greyColor = FindResource<Color>("BackgroundGreyColor");
            var baseColor = FindResource<Color>("BackgroundBaseColor");
            var textGreyColor = FindResource<Color>("TextGreyColor");
            var lang = FindResource<IValueConverter>("Lang");

            var rootGrid = new Grid { BackgroundColor = greyColor };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = FindResource<GridLength>("NavigationViewHeight") });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var navigationControl = new NavigationControl();
            Grid.SetColumn(navigationControl, 0);
            Grid.SetRow(navigationControl, 0);
            rootGrid.Children.Add(navigationControl);

            var scrollView = new ScrollView { BackgroundColor = greyColor };
            Grid.SetRow(scrollView, 1);

            var contentGrid = new Grid { BackgroundColor = greyColor };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });

            var titleView = new TitleView();
            titleView.SetBinding(TitleView.TitleLeftTextProperty, new Binding(".", converter: lang, converterParameter: "Imprint"));
            contentGrid.Children.Add(titleView);

            var versionGrid = new Grid { Padding = new Thickness(15, 0, 0, 0), RowSpacing = 0, BackgroundColor = baseColor };
            Grid.SetRow(versionGrid, 1);
            versionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            versionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            versionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            versionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            versionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var storeCaption = CreateCaptionLabel(lang, "VersionStore");
            Grid.SetRow(storeCaption, 0);
            Grid.SetColumn(storeCaption, 0);
            storeCaption.Margin = new Thickness(0, 15, 0, 16);
            versionGrid.Children.Add(storeCaption);

            var storeValue = CreateValueLabel(textGreyColor, "StoreVersion");
            Grid.SetRow(storeValue, 0);
            Grid.SetColumn(storeValue, 1);
            storeValue.Margin = new Thickness(0, 15, 15, 16);
            versionGrid.Children.Add(storeValue);

            var versionSeparator = CreateSeparator(greyColor, 1);
            Grid.SetColumnSpan(versionSeparator, 2);
            versionGrid.Children.Add(versionSeparator);

            var buildCaption = CreateCaptionLabel(lang, "VersionBuild");
            Grid.SetRow(buildCaption, 2);
            Grid.SetColumn(buildCaption, 0);
            buildCaption.Margin = new Thickness(0, 16, 0, 15);
            versionGrid.Children.Add(buildCaption);

            var buildValue = CreateValueLabel(textGreyColor, "BuildVersion");
            Grid.SetRow(buildValue, 2);
            Grid.SetColumn(buildValue, 1);
            buildValue.Margin = new Thickness(0, 16, 15, 15);
            buildValue.SetBinding(TouchEffect.TapCommandProperty, new Binding("TapForDevModeCommand"));
            buildValue.Effects.Add(new TouchEffect());
            versionGrid.Children.Add(buildValue);

            contentGrid.Children.Add(versionGrid);

            contentGrid.Children.Add(CreateSeparator(greyColor, 2));

            var aboutStack = new StackLayout { Padding = new Thickness(15), BackgroundColor = baseColor };
            Grid.SetRow(aboutStack, 3);
            Grid.SetRowSpan(aboutStack, 2);

            var companyLabel = new Label { FontSize = 17, Style = FindResource<Style>("BoldLabel") };
            companyLabel.SetBinding(Label.TextProperty, new Binding(".", converter: lang, converterParameter: "AboutCompany"));
            aboutStack.Children.Add(companyLabel);

            var aboutTextLabel = new Label { FontSize = 17, TextColor = textGreyColor };
            aboutTextLabel.SetBinding(Label.TextProperty, new Binding(".", converter: lang, converterParameter: "AboutText"));
            aboutStack.Children.Add(aboutTextLabel);

            contentGrid.Children.Add(aboutStack);

            contentGrid.Children.Add(CreateSeparator(greyColor, 5));

            var linksGrid = new Grid { BackgroundColor = greyColor };
            Grid.SetRow(linksGrid, 6);
            linksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            linksGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            linksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            linksGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            linksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var eulaRow = CreateLinkRow(lang, baseColor, 0, "ShowEULACommand", "EULA");
            eulaRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            linksGrid.Children.Add(eulaRow);

            linksGrid.Children.Add(CreateSeparator(greyColor, 1));

            var agbRow = CreateLinkRow(lang, baseColor, 2, "ShowAGBCommand", "AGB");
            agbRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            linksGrid.Children.Add(agbRow);

            linksGrid.Children.Add(CreateSeparator(greyColor, 3));

            linksGrid.Children.Add(CreateLinkRow(lang, baseColor, 4, "ShowURPCommand", "URP"));

            contentGrid.Children.Add(linksGrid);

            var bottomFill = CreateSeparator(greyColor, 7);
            bottomFill.VerticalOptions = LayoutOptions.FillAndExpand;
            contentGrid.Children.Add(bottomFill);

            scrollView.Content = contentGrid;
            rootGrid.Children.Add(scrollView);

            Content = rootGrid;
        }

        /// <summary>
        /// Looks in the page's own Resources first, so a page entry overrides an application entry
        /// with the same key; otherwise it reads Application.Current.Resources and casts straight
        /// to T.
        /// </summary>
        private T FindResource<T>(string key) {
            if (Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        private static Label CreateCaptionLabel(IValueConverter lang, string textKey) {
            var label = new Label { FontSize = 17, HorizontalTextAlignment = TextAlignment.Start };
            // Path "." hands the binding context itself to Lang, and textKey as parameter selects
            // the text, so the text does not come from a property named textKey.
            label.SetBinding(Label.TextProperty, new Binding(".", converter: lang, converterParameter: textKey));
            AddLetterSpacing(label);
            return label;
        }

        private static Label CreateValueLabel(Color textColor, string path) {
            var label = new Label { FontSize = 16, TextColor = textColor, HorizontalTextAlignment = TextAlignment.End };
            label.SetBinding(Label.TextProperty, new Binding(path));
            AddLetterSpacing(label);
            return label;
        }

        private static void AddLetterSpacing(Label label) {
            label.SetValue(LetterSpacingEffect.LetterSpacingProperty, LabelLetterSpacing);
            label.Effects.Add(new LetterSpacingEffect());
        }

        private static BoxView CreateSeparator(Color color, int row) {
            var separator = new BoxView { BackgroundColor = color };
            // Only a row is set, so in a parent row of height 1 it draws a one-unit line, and in
            // larger rows it fills them.
            Grid.SetRow(separator, row);
            return separator;
        }

        private static Grid CreateLinkRow(IValueConverter lang, Color backgroundColor, int row, string commandPath, string textKey) {
            var grid = new Grid { Padding = new Thickness(15), BackgroundColor = backgroundColor };
            Grid.SetRow(grid, row);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
            grid.GestureRecognizers.Add(tap);

            var label = CreateCaptionLabel(lang, textKey);
            Grid.SetColumn(label, 0);
            // Label and arrow ignore input so taps reach the grid's TapGestureRecognizer and fire
            // the bound command.
            label.InputTransparent = true;
            grid.Children.Add(label);

            var arrow = new Image {
                Source = "ic_arrow_right.png",
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true
            };
            Grid.SetColumn(arrow, 1);
            grid.Children.Add(arrow);

            return grid;
        }
    }
}
