/*
 * Code-behind for the password-recovery screen, pairing its compiled XAML layout with
 * ForgotPasswordViewModel through the generic BaseContentPage base.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Resources;
using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages
{
    /// <summary>
    /// Forgot Password page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : BaseContentPage<ForgotPasswordPage, ForgotPasswordViewModel>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ForgotPasswordPage()
        {
            // Builds the controls declared in the compiled XAML, so any code that uses named
            // elements must run after this call.
            InitializeComponent();
        }
    }
}
