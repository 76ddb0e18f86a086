/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
namespace quadaRa.Core.Pages.Config
{
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloorBellPage
    {
        public FloorBellPage()
        {
            // Builds the XAML-defined controls; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
