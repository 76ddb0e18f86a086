/*
 * Builds the login page in code rather than XAML: a scroll view over a seven-row grid holding the
 * navigation bar, a blue header with a hint, the title, a form of user name, password and
 * read-only gateway fields, and a logon area. The form fields bind to the view model's Value
 * properties, and IsLoading swaps the logon label for a spinner. Every style, colour and converter
 * comes from the application resources.
 */
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Forms.Views;
using MvvmCross.Commands;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer;
using FFImageLoading.Forms;

using quadaRa.Core.Services;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using quadaRa.Core.Effects;

using quadaRa.Core.ViewModels.AccountManagement;

namespace quadaRa.Core.Pages.AccountManagement {
    public partial class LoginPage : BaseContentPage<LoginPage, LoginViewModel> {
        private Label UsernameEntry;
        /// <summary>
        /// Set at the end of InitializeComponent to the password entry it creates.
        /// </summary>
        private ExtendedEntry PasswordEntry;

        /// <summary>
        /// Looks up only the application-wide resource dictionary, not page resources; a missing
        /// key throws and a wrong type fails at the cast.
        /// </summary>
        private static object FindResource(string key) {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Binds to the context itself; the converter's parameter is the localisation key.
        /// </summary>
        private static Binding LangBinding(IValueConverter lang, string key) {
            return new Binding(".", converter: lang, converterParameter: key);
        }

        /// <summary>
        /// Builds the page in code, so grid rows here must match the row indices set on each child.
        /// </summary>
        private void InitializeComponent() {
            var lang = (IValueConverter)FindResource("Lang");
            var equality = (IValueConverter)FindResource("EqualityConverter");
            var textGrey = (Color)FindResource("TextGreyColor");

            Style = (Style)FindResource("OnboardingPageStyle");

            var scrollView = new ScrollView();
            var rootGrid = new Grid {
                BackgroundColor = (Color)FindResource("BackgroundGreyColor")
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("NavigationViewHeight") });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(62) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var navigation = new NavigationControl();
            Grid.SetRow(navigation, 0);
            rootGrid.Children.Add(navigation);

            var headerBox = new BoxView {
                Color = (Color)FindResource("GeneralBlue")
            };
            Grid.SetRow(headerBox, 1);
            rootGrid.Children.Add(headerBox);

            var noCredentialsLabel = new Label {
                Style = (Style)FindResource("RegularLabel"),
                Margin = new Thickness(6, 15, 6, 15),
                FontSize = 18,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            noCredentialsLabel.SetBinding(Label.TextProperty, LangBinding(lang, "NoLoginCredentialsToolTipShort"));
            Grid.SetRow(noCredentialsLabel, 1);
            rootGrid.Children.Add(noCredentialsLabel);

            var titleLabel = new Label {
                Style = (Style)FindResource("ExtraBoldLabel"),
                Margin = new Thickness(0, 26, 0, 6),
                FontSize = 28,
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, LangBinding(lang, "Login"));
            titleLabel.SetValue(LetterSpacingEffect.LetterSpacingProperty, -0.3f);
            titleLabel.Effects.Add(new LetterSpacingEffect());
            Grid.SetRow(titleLabel, 2);
            rootGrid.Children.Add(titleLabel);

            var descriptionLabel = new Label {
                TextColor = textGrey,
                FontSize = 18,
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            descriptionLabel.SetBinding(Label.TextProperty, LangBinding(lang, "LoginDescription"));
            descriptionLabel.SetValue(LetterSpacingEffect.LetterSpacingProperty, -0.3f);
            descriptionLabel.Effects.Add(new LetterSpacingEffect());
            Grid.SetRow(descriptionLabel, 4);
            rootGrid.Children.Add(descriptionLabel);

            var topSeparator = new BoxView {
                BackgroundColor = (Color)FindResource("BackgroundBaseColor")
            };
            Grid.SetRow(topSeparator, 3);
            rootGrid.Children.Add(topSeparator);

            var formGrid = new Grid();
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Grid.SetRow(formGrid, 4);

            var userNameLabel = new Label {
                StyleId = "UsernameEntry",
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = textGrey,
                FontSize = 15,
                Margin = new Thickness(17, 101, 0, 5)
            };
            userNameLabel.SetBinding(Label.TextProperty, LangBinding(lang, "UserName"));
            Grid.SetRow(userNameLabel, 1);
            formGrid.Children.Add(userNameLabel);

            var userNameEntry = new ExtendedEntry {
                FontSize = 18,
                BackgroundColor = Color.White,
                Margin = new Thickness(15, 0, 15, 0),
                Keyboard = Keyboard.Email
            };
            userNameEntry.SetBinding(Entry.TextProperty, new Binding("Username.Value"));
            userNameEntry.Completed += onUsernameCompleted;
            Grid.SetRow(userNameEntry, 2);
            formGrid.Children.Add(userNameEntry);

            var passwordHeaderGrid = new Grid();
            Grid.SetRow(passwordHeaderGrid, 3);

            var passwordLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = textGrey,
                FontSize = 15,
                Margin = new Thickness(17, 25, 0, 5)
            };
            passwordLabel.SetBinding(Label.TextProperty, LangBinding(lang, "Password"));
            passwordHeaderGrid.Children.Add(passwordLabel);

            var forgotPasswordLabel = new Label {
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 16,
                TextColor = (Color)FindResource("ButtonBlueColor"),
                Margin = new Thickness(5, 25, 17, 5)
            };
            forgotPasswordLabel.SetBinding(Label.TextProperty, LangBinding(lang, "ForgotPassword"));
            forgotPasswordLabel.SetValue(LetterSpacingEffect.LetterSpacingProperty, -0.2f);
            var forgotPasswordTap = new TapGestureRecognizer();
            forgotPasswordTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ForgotPasswordCommand"));
            forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);
            forgotPasswordLabel.Effects.Add(new LetterSpacingEffect());
            passwordHeaderGrid.Children.Add(forgotPasswordLabel);

            formGrid.Children.Add(passwordHeaderGrid);

            var passwordEntry = new ExtendedEntry {
                StyleId = "PasswordEntry",
                FontSize = 18,
                Margin = new Thickness(15, 0, 15, 0),
                BackgroundColor = Color.White,
                IsPassword = true
            };
            passwordEntry.SetBinding(Entry.TextProperty, new Binding("Password.Value"));
            passwordEntry.Completed += onPasswordCompleted;
            Grid.SetRow(passwordEntry, 4);
            formGrid.Children.Add(passwordEntry);

            var gatewayLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = textGrey,
                FontSize = 15,
                Margin = new Thickness(17, 31, 0, 5)
            };
            gatewayLabel.SetBinding(Label.TextProperty, LangBinding(lang, "GatewayName"));
            Grid.SetRow(gatewayLabel, 5);
            formGrid.Children.Add(gatewayLabel);

            var gatewayEntry = new ExtendedEntry {
                FontSize = 18,
                TextColor = textGrey,
                BackgroundColor = Color.White,
                IsReadOnly = true,
                Margin = new Thickness(15, 0, 15, 0),
                Keyboard = Keyboard.Text
            };
            gatewayEntry.SetBinding(Entry.TextProperty, new Binding("GatewayName.Value"));
            Grid.SetRow(gatewayEntry, 6);
            formGrid.Children.Add(gatewayEntry);

            var gatewayHintLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = textGrey,
                FontSize = 15,
                Margin = new Thickness(17, 31, 0, 5)
            };
            gatewayHintLabel.SetBinding(Label.TextProperty, LangBinding(lang, "GatewaySearchToolTip"));
            Grid.SetRow(gatewayHintLabel, 7);
            formGrid.Children.Add(gatewayHintLabel);

            rootGrid.Children.Add(formGrid);

            var bottomSeparator = new BoxView {
                BackgroundColor = (Color)FindResource("BackgroundBaseColor")
            };
            Grid.SetRow(bottomSeparator, 5);
            rootGrid.Children.Add(bottomSeparator);

            var logonGrid = new Grid();
            Grid.SetRow(logonGrid, 6);

            var logonButton = new ContentView();
            Grid.SetRow(logonButton, 0);
            logonButton.SetBinding(TouchEffect.TapCommandProperty, new Binding("LoginCommand"));
            logonButton.Effects.Add(new TouchEffect());

            var logonLabel = new Label {
                Style = (Style)FindResource("DemiLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                FontSize = 20
            };
            logonLabel.SetBinding(Label.TextProperty, LangBinding(lang, "Logon"));
            logonLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: equality, converterParameter: "=false"));
            logonLabel.SetValue(LetterSpacingEffect.LetterSpacingProperty, -0.2f);
            logonLabel.Effects.Add(new LetterSpacingEffect());
            logonButton.Content = logonLabel;
            logonGrid.Children.Add(logonButton);

            var loadingIndicator = new ActivityIndicator {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(loadingIndicator, 0);
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: equality, converterParameter: "=true"));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading", converter: equality, converterParameter: "=true"));
            logonGrid.Children.Add(loadingIndicator);

            rootGrid.Children.Add(logonGrid);

            UsernameEntry = userNameLabel;
            PasswordEntry = passwordEntry;

            scrollView.Content = rootGrid;
            Content = scrollView;
        }
    }
}
