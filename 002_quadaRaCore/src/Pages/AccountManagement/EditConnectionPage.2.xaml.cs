/*
 * Builds the connection-edit page in code: a navigation bar sits above a scrolling form whose
 * entries bind to the view model's GatewayName, Domain, SipPort, Username, Password and HttpPort
 * values. Gateway name, SIP port and HTTP port are shown read-only. Label text comes through the
 * "Lang" converter, keyed by a language key.
 */
using Octane.Xamarin.Forms.VideoPlayer;
using quadaRa.Core.Effects;
using quadaRa.Core.Services;
using quadaRa.Core.ViewModels.AccountManagement;
using quadaRa.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditConnectionPage : BaseContentPage<EditConnectionPage, EditConnectionViewModel>
    {
        public EditConnectionPage() : base()
        {
            this.InitializeComponent();
            Title = Trans.Edit_Connect;
        }

        /// <summary>
        /// Form rows alternate an Auto label row with a 46-high entry row. The star row 14 takes
        /// the leftover height, which pushes the separator and the button to the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            Style = GetResource<Style>("BaseContentPageStyle");

            var rootGrid = new Grid
            {
                BackgroundColor = GetResource<Color>("BackgroundGreyColor"),
                RowDefinitions =
                {
                    new RowDefinition { Height = GetResource<GridLength>("NavigationViewHeight") },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var navigationControl = new NavigationControl();
            Grid.SetRow(navigationControl, 0);
            rootGrid.Children.Add(navigationControl);

            var formGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 60 },
                    new RowDefinition { Height = 1 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 46 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 46 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 46 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 46 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 46 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 46 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 1 },
                    new RowDefinition { Height = GetResource<GridLength>("BottomButtonHeight") }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var titleView = new TitleView();
            Grid.SetRow(titleView, 0);
            titleView.SetBinding(TitleView.TitleLeftTextProperty, CreateLangBinding("Connection"));
            formGrid.Children.Add(titleView);

            var topSeparator = new BoxView { BackgroundColor = GetResource<Color>("BackgroundBaseColor") };
            Grid.SetRow(topSeparator, 1);
            formGrid.Children.Add(topSeparator);

            AddToRow(formGrid, CreateFieldLabel("GatewayName", new Thickness(17, 24, 0, 5)), 2);

            var gatewayNameEntry = new ExtendedEntry
            {
                FontSize = 16,
                IsReadOnly = true,
                TextColor = GetResource<Color>("TextGreyColor"),
                BackgroundColor = Color.White,
                Margin = new Thickness(15, 0, 15, 0),
                Keyboard = Keyboard.Url
            };
            gatewayNameEntry.SetBinding(Entry.TextProperty, new Binding("GatewayName.Value"));
            AddToRow(formGrid, gatewayNameEntry, 3);

            AddToRow(formGrid, CreateFieldLabel("ServerIP", new Thickness(17, 24, 0, 5)), 4);

            var domainEntry = new ExtendedEntry
            {
                FontSize = 16,
                BackgroundColor = Color.White,
                Margin = new Thickness(15, 0, 15, 0),
                Keyboard = Keyboard.Url
            };
            domainEntry.SetBinding(Entry.TextProperty, new Binding("Domain.Value"));
            AddToRow(formGrid, domainEntry, 5);

            AddToRow(formGrid, CreateFieldLabel("SipPort", new Thickness(17, 17, 0, 5)), 6);

            var sipPortEntry = new ExtendedEntry
            {
                FontSize = 16,
                IsReadOnly = true,
                TextColor = GetResource<Color>("TextGreyColor"),
                Margin = new Thickness(15, 0, 15, 0),
                BackgroundColor = Color.White,
                Keyboard = Keyboard.Numeric
            };
            sipPortEntry.SetBinding(Entry.TextProperty, new Binding("SipPort.Value"));
            AddToRow(formGrid, sipPortEntry, 7);

            AddToRow(formGrid, CreateFieldLabel("UserName", new Thickness(17, 17, 0, 5)), 8);

            var usernameEntry = new ExtendedEntry
            {
                FontSize = 16,
                BackgroundColor = Color.White,
                Margin = new Thickness(15, 0, 15, 0),
                Keyboard = Keyboard.Email
            };
            usernameEntry.SetBinding(Entry.TextProperty, new Binding("Username.Value"));
            AddToRow(formGrid, usernameEntry, 9);

            AddToRow(formGrid, CreateFieldLabel("Password", new Thickness(17, 17, 0, 5)), 10);

            var passwordEntry = new ExtendedEntry
            {
                FontSize = 16,
                Margin = new Thickness(15, 0, 15, 0),
                BackgroundColor = Color.White,
                IsPassword = true
            };
            passwordEntry.SetBinding(Entry.TextProperty, new Binding("Password.Value"));
            AddToRow(formGrid, passwordEntry, 11);

            AddToRow(formGrid, CreateFieldLabel("HttpPort", new Thickness(17, 17, 0, 5)), 12);

            var httpPortEntry = new ExtendedEntry
            {
                FontSize = 16,
                IsReadOnly = true,
                TextColor = GetResource<Color>("TextGreyColor"),
                Margin = new Thickness(15, 0, 15, 0),
                BackgroundColor = Color.White
            };
            httpPortEntry.SetBinding(Entry.TextProperty, new Binding("HttpPort.Value"));
            AddToRow(formGrid, httpPortEntry, 13);

            var bottomSeparator = new BoxView { BackgroundColor = GetResource<Color>("BackgroundBaseColor") };
            AddToRow(formGrid, bottomSeparator, 15);

            var buttonGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var connectLabel = new Label
            {
                Style = GetResource<Style>("DemiLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                FontSize = 20
            };
            connectLabel.SetBinding(Label.TextProperty, CreateLangBinding("Connect"));
            connectLabel.SetBinding(VisualElement.IsVisibleProperty, CreateLoadingBinding("=false"));
            connectLabel.SetValue(LetterSpacingEffect.LetterSpacingProperty, -0.2f);
            connectLabel.Effects.Add(new LetterSpacingEffect());

            var connectButton = new ContentView { Content = connectLabel };
            connectButton.SetBinding(TouchEffect.TapCommandProperty, new Binding("ConnectCommand"));
            connectButton.Effects.Add(new TouchEffect());
            AddToRow(buttonGrid, connectButton, 0);

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, CreateLoadingBinding("=true"));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, CreateLoadingBinding("=true"));
            AddToRow(buttonGrid, loadingIndicator, 0);

            AddToRow(formGrid, buttonGrid, 16);

            var scrollView = new ScrollView { Content = formGrid };
            AddToRow(rootGrid, scrollView, 1);

            Content = rootGrid;
        }

        private static void AddToRow(Grid grid, View view, int row)
        {
            Grid.SetRow(view, row);
            grid.Children.Add(view);
        }

        private Label CreateFieldLabel(string langKey, Thickness margin)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = GetResource<Color>("TextGreyColor"),
                FontSize = 15,
                Margin = margin
            };
            label.SetBinding(Label.TextProperty, CreateLangBinding(langKey));
            label.SetValue(LetterSpacingEffect.LetterSpacingProperty, -0.1f);
            label.Effects.Add(new LetterSpacingEffect());
            return label;
        }

        private Binding CreateLangBinding(string langKey)
        {
            return new Binding(".", converter: GetResource<IValueConverter>("Lang"), converterParameter: langKey);
        }

        /// <summary>
        /// Callers pass "=true" or "=false", so the connect label and the spinner show in opposite
        /// loading states.
        /// </summary>
        private Binding CreateLoadingBinding(string comparison)
        {
            return new Binding("IsLoading", converter: GetResource<IValueConverter>("EqualityConverter"), converterParameter: comparison);
        }

        private T GetResource<T>(string key)
        {
            // Page resources win over application ones, and the cast throws if the stored value is
            // not a T.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
