/*
 * Code-behind for a page whose generic base pairs it with a news detail view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    public partial class NewsDetailPage : BaseContentPage<NewsDetailPage, ViewModels.NewsDetailViewModel>
    {
        public NewsDetailPage()
		{
            // Builds the controls declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }
	}
}
