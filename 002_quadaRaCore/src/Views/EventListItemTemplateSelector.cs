/*
 * Picks the row template for an event list item: escaped-call items get EscapedCallTemplate and
 * news items get NewsTemplate.
 */
using System;
using Xamarin.Forms;
using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.Views
{
    public class EventListItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EscapedCallTemplate { get; set; }

        public DataTemplate NewsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is EscapedCallItem)
                return EscapedCallTemplate;
            if (item is NewsItem)
                return NewsTemplate;

            // Any other item type, null included, fails here instead of returning a template.
            throw new ArgumentException("unknown item type (I only know escaped calls and messages)", nameof(item));
        }
    }
}
