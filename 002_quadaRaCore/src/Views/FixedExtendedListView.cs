/*
 * ExtendedListView subclass that adds no members and only calls the base constructor.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    public class FixedExtendedListView : ExtendedListView
    {              
        public FixedExtendedListView() : base()
        {
        }
    }
}
