/*
 * Chooses a tab template for a TabView. A hidden tab strip takes priority over the item.
 * Otherwise, the item's view model type picks one of three templates that are assigned from
 * outside the class.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

using quadaRa.Core.ViewModels;
using MvvmCross;
using quadaRa.Core.Services;

namespace quadaRa.Core.Pages
{
    public class RootTabsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HideTabbarTemplate { get; set; }
        public DataTemplate HomeTemplate { get; set; }
        public DataTemplate DeliveryTemplate { get; set; }
        public DataTemplate SmartHomeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var tabView = container as TabView;
            // A container that is not a TabView skips this check and goes straight to matching by
            // type.
            if (tabView != null && !tabView.IsTabStripVisible)
            {
                return HideTabbarTemplate;
            }

            if (item is HomeViewModel)
            {
                return HomeTemplate;
            }
            if (item is DeliveryViewModel)
            {
                return DeliveryTemplate;
            }
            if (item is SmartHomeViewModel)
            {
                return SmartHomeTemplate;
            }
            // A null item, or any type other than the three view models, throws.
            throw new ArgumentException($"unknown viewmodel type for tab: {item?.GetType()}", nameof(item));
        }
    }
}
