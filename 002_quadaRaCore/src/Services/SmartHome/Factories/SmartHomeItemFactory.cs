/*
 * Builds a view-model item for a smart-home component. The component's control type picks the item
 * class, its label becomes the title, and its component type picks an icon file. Of the items
 * built here, only button items receive the dialog service given to the constructor.
 */
using quadaRa.Core.ViewModels.Items.SmartHome;
using System;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace quadaRa.Core.Services.SmartHome.Factories
{
    public class SmartHomeItemFactory : ISmartHomeItemFactory
    {
        private IUserDialogs _userDialogs;

        public SmartHomeItemFactory(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// A control type with no case throws ArgumentException before the title or icon is set, so
        /// the caller never gets a partly filled item.
        /// </summary>
        public ISmartHomeBaseItem Create(IComponent component)
        {
            ISmartHomeBaseItem item = CreateItem(component);
            item.Title = component.Label;

            AddIcon(component.ComponentType, item);

            return item;
        }

        private ISmartHomeBaseItem CreateItem(IComponent component)
        {
            // A component whose control type string failed to parse carries the enum's default
            // value, and it only gets an item if that value has a case here.
            switch (component.ControlType)
            {
                case ControlType.Slider:
                    return new SliderItem(component);
                case ControlType.Taster:
                    return new ButtonItem(component, _userDialogs);
                case ControlType.Textbox:
                    return new StatusItem(component);
                case ControlType.Toggle:
                    return new SwitchItem(component);
                case ControlType.UpDownSwitch:
                    return new ThreeStateSwitchItem(component);
                default:
                    throw new ArgumentException("Unknown controltype!");
            }
        }

        /// <summary>
        /// A component type with no case, including an unparsed type string, leaves Icon unchanged
        /// by this method. Light components use the ic_lightning file.
        /// </summary>
        private static void AddIcon(ComponentType type, ISmartHomeBaseItem item)
        {
            switch (type)
            {
                case ComponentType.Brightness:
                    item.Icon = "ic_brightness.png";
                    break;
                case ComponentType.Curtain:
                    item.Icon = "ic_curtain.png";
                    break;
                case ComponentType.Humidity:
                    item.Icon = "ic_humidity.png";
                    break;
                case ComponentType.Light:
                    item.Icon = "ic_lightning.png";
                    break;
                case ComponentType.Temperature:
                    item.Icon = "ic_temperature.png";
                    break;
                case ComponentType.Window:
                    item.Icon = "ic_window.png";
                    break;
                case ComponentType.DoorOpener:
                    item.Icon = "ic_dooropener.png";
                    break;
                default:
                    break;
            }
        }
    }
}
