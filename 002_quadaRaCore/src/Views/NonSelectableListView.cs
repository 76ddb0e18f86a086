using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// List whose rows are never selected; the rows act through their own controls.
    /// </summary>
    public class NonSelectableListView : ListView
    {
        public NonSelectableListView()
        {
            SelectionMode = ListViewSelectionMode.None;
        }
    }
}
