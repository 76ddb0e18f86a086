/*
 * Builds the Forms application and creates styled tab items from its shared resources. The
 * constructor passes the service container to IOCContainer.RegisterSetup and then calls
 * InitializeComponent, which loads the XAML resources. The tab factory methods later read those
 * resources by key. Each tab item binds its selection, badge and text to its binding context.
 */
using MvvmCross.IoC;
using MvvmCross.Forms.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class App : MvxFormsApplication
        {
                public App()
                {
                        ConfigureBasicServices();
                        IOCContainer.RegisterSetup(ServiceContainer.Container);
                        // CreateTabItem reads resources by key, so it only works after this call.
                        InitializeComponent();
                        this.ConfigureGlobalStyles();
                }

                private void ConfigureBasicServices()
                {
                }

                private void ConfigureGlobalStyles()
                {
                }

                internal TabViewItem CreateHomeTabItem()
                {
                        return CreateTabItem("ic_call_accept.png", "ic_call_accept_black.png", "TabHome");
                }

                internal TabViewItem CreateDeliveryTabItem()
                {
                        return CreateTabItem("ic_packages_inactive.png", "ic_packages_active.png", "TabDelivery");
                }

                private TabViewItem CreateTabItem(string icon, string iconSelected, string textKey)
                {
                        var item = new TabViewItem();
                        item.ControlTemplate = (ControlTemplate)Resources["TabItemTemplate"];
                        // IsTabSelected and BadgeText resolve against the item's binding context,
                        // which this method never sets.
                        item.SetBinding(TabViewItem.IsSelectedProperty, "IsTabSelected");
                        item.TextColor = (Color)Resources["TextInactiveColor"];
                        item.TextColorSelected = Color.Black;
                        item.BackgroundColor = Color.White;
                        item.Icon = icon;
                        item.IconSelected = iconSelected;
                        // The "." path passes the whole binding context to the "Lang" converter,
                        // which receives textKey, for example "TabHome", as its parameter.
                        item.SetBinding(TabViewItem.TextProperty, new Binding(".", converter: (IValueConverter)Resources["Lang"], converterParameter: textKey));
                        item.SetBinding(TabViewItem.BadgeTextProperty, "BadgeText");
                        return item;
                }
        }
}
