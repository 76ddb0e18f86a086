/*
 * MvvmCross-based Xamarin.Forms application whose content is declared in App.xaml markup.
 */
using MvvmCross.Forms.Core;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core
{
    [XamlFilePath("App.xaml")]
    public partial class App : MvxFormsApplication
    {
        public App() : base()
        {
            // Loads the App.xaml markup into this instance.
            InitializeComponent();
        }
    }
}
