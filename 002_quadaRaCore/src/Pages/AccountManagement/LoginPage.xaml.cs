/*
 * Login page bound to LoginViewModel whose handlers move focus from the username entry to the
 * password entry, then run the view model's login command once the password is completed.
 */
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using quadaRa.Core.Views;
using quadaRa.Core.ViewModels.AccountManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace quadaRa.Core.Pages.AccountManagement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage<LoginPage, LoginViewModel>
    {
        public LoginPage()
        {
            InitializeComponent();
        }

		void onUsernameCompleted(object sender, EventArgs args)
		{
			PasswordEntry.Focus();
		}

		void onPasswordCompleted(object sender, EventArgs args)
		{
			// When the view model has no login command set, completing the password does nothing
			// instead of throwing.
			if (ViewModel.LoginCommand != null)
			{
				ViewModel.LoginCommand.Execute();
			}
		}
    }
}
