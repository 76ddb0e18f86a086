/*
 * Code-behind for a login page whose view model type is fixed by the generic base class; the class
 * is partial and joined with its compiled XAML.
 */
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using quadaRa.Core.Pages.Storage;
using quadaRa.Core.PopupPages;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.AccountManagement;
using quadaRa.Core.Views;
using MvvmCross.Forms.Presenters.Attributes;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage<LoginPage, LoginViewModel>
    {
        public LoginPage()
        {
            // Builds the controls declared in the XAML and must run before any of them are
            // accessed.
            InitializeComponent();
        }

    }
}
