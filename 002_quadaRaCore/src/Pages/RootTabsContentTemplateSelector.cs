/*
 * Picks the page shown for a tab from the type of its view model. Home, delivery and smart-home
 * view models each go to a factory that wraps page creation in a DataTemplate and sets the view
 * model as the page's DataContext. The constructor fills in these factories as settable
 * properties, so callers can replace them. For the home tab, the orientation is read from the IoC
 * container when the template builds its page, not when the template is selected.
 */
using System;
using Xamarin.Forms;

using quadaRa.Core.ViewModels;
using MvvmCross;
using quadaRa.Core.Services;
using quadaRa.Core.Pages.Tablet.Landscape;

namespace quadaRa.Core.Pages
{
    public class RootTabsContentTemplateSelector : DataTemplateSelector
    {
        public Func<object, DataTemplate> HomePageTemplate { get; set; }
        public Func<object, DataTemplate> DeliveryPageTemplate { get; set; }
        public Func<object, DataTemplate> SmartHomePageTemplate { get; set; }

        public RootTabsContentTemplateSelector()
        {
            HomePageTemplate = vm =>
            {
                return new DataTemplate(() =>
                {
                    // The orientation service is resolved inside the template's loader, so each
                    // page it builds uses the orientation at that moment. Because of HasFlag, any
                    // value that includes the Landscape bit gets the master-detail page, and every
                    // other value gets the single home page.
                    if (Mvx.IoCProvider.Resolve<IOrientationDetectionService>().CurrentOrientation.HasFlag(UIType.Landscape))
                    {
                        return new HomePageMasterDetail() { DataContext = vm};
                    }
                    else
                    {
                        return new HomePage() { DataContext = vm };
                    }
                });
            };

            DeliveryPageTemplate = vm =>
            {
                return new DataTemplate(() =>
                {
                    return new DeliveryPage() { DataContext = vm };
                });
            };

            SmartHomePageTemplate = vm =>
            {
                return new DataTemplate(() =>
                {
                    return new SmartHomePage() { DataContext = vm};
                });
            };
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case HomeViewModel vm:
                    {
                        // Each selection calls the factory again, which builds a new DataTemplate
                        // that captures this view model.
                        return HomePageTemplate(vm);
                    }
                case DeliveryViewModel vm:
                    {
                        return DeliveryPageTemplate(vm);
                    }
                case SmartHomeViewModel vm:
                    {
                        return SmartHomePageTemplate(vm);
                    }
                default:
                    // A null item also lands here, and the message then shows an empty type name.
                    throw new ArgumentException($"unknown viewmodel type for tab: {item?.GetType()}", nameof(item));
            }
        }
    }
}
