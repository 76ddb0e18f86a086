/*
 * Code-behind for a configuration page whose base class is typed with GeneralViewModel; it only
 * loads its markup.
 */
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using quadaRa.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContentPage = Xamarin.Forms.ContentPage;

namespace quadaRa.Core.Pages.Config {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralPage : BaseContentPage<GeneralPage, ViewModels.Config.GeneralViewModel>
    {
        public GeneralPage() {
            // Builds the controls declared in the page's XAML, which the XamlCompilation attribute
            // has compiled at build time.
            InitializeComponent();
        }
    }

}
