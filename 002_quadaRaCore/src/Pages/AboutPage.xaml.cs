/*
 * Builds the about page's XAML layout when constructed; a failure is logged as an error instead of
 * thrown, so the page is still created.
 */
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels;
using MvvmCross;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : BaseContentPage<AboutPage, AboutViewModel>
	{
		public AboutPage()
		{
			try
			{
                InitializeComponent();
            }
			catch (System.Exception ex)
			{
                // The logger is resolved only on failure, so an ILogger must already be registered
                // with MvvmCross.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(ex, ".ctor", "/Users/runner/work/1/s/quadaRa/quadaRa.Core/Pages/AboutPage.xaml.cs", 20, LogLevel.Error, LogCategory.Other);
            }
		}
	}
}
