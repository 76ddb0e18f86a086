/*
 * Code-behind for a XAML-defined page whose constructor only builds the controls declared in its
 * compiled markup.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Forms.Views;
using MvvmCross.Plugin.Messenger;
using quadaRa.Core.Events;
using quadaRa.Core.ViewModels;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage
    {
        public DeliveryPage()
        {
            // Named XAML elements stay null until this call runs, so any later constructor code
            // that uses them must come after it.
            InitializeComponent();
        }
    }
}
