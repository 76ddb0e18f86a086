using System;
using quadaRa.Core.ViewModels.Items;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Picks the home-list template by item type: escaped-call items get EscapedCallTemplate and
    /// news items get NewsTemplate. Anything else throws.
    /// </summary>
    public class HomePageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EscapedCallTemplate { get; set; }
        public DataTemplate NewsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case EscapedCallItem escapedCallItem:
                    return EscapedCallTemplate;
                case NewsItem newsItem:
                    return NewsTemplate;
                default:
                    // Type patterns never match null, so a null item ends here and throws an
                    // ArgumentException naming "item".
                    throw new ArgumentException("unknown item type (I only know escaped calls and messages)", nameof(item));
            }
        }
    }
}
