/*
 * Chooses the Xamarin.Forms DataTemplate for a smart-home list item by testing its runtime type
 * against five item classes and returning the matching template property, which must be assigned
 * beforehand or null is returned.
 */
using System;
using quadaRa.Core.ViewModels.Items.SmartHome;
using Xamarin.Forms;

namespace quadaRa.Core.DataTemplateSelectors
{
    public class SmartHomeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SwitchTemplate { get; set; }
        public DataTemplate SliderTemplate { get; set; }
        public DataTemplate StatusTemplate { get; set; }
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate ThreeStateSwitchTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Tests run in this order, so an object matching more than one of them gets the
            // earliest template.
            if (item is SliderItem)
            {
                return SliderTemplate;
            }

            if (item is SwitchItem)
            {
                return SwitchTemplate;
            }

            if (item is StatusItem)
            {
                return StatusTemplate;
            }

            if (item is ButtonItem)
            {
                return ButtonTemplate;
            }

            if (item is ThreeStateSwitchItem)
            {
                return ThreeStateSwitchTemplate;
            }

            // A null item matches no test and lands here too, but item.GetType() then throws a
            // NullReferenceException instead of this ArgumentException.
            throw new ArgumentException($"Unknown item type: {item.GetType()}");
        }
    }
}
