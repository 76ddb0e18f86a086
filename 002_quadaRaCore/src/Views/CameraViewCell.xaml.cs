/*
 * Builds a list cell from its compiled XAML, logging any load failure through the logger resolved
 * from the container.
 */
using System;
using System.CodeDom.Compiler;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CameraViewCell : ViewCell
	{
		public CameraViewCell ()
		{
			try
            {
				InitializeComponent ();
            }
			catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<Services.Logger.ILogger>().LogException(ex, logLevel: LogLevel.Error, category: LogCategory.Other);
                // A bare throw keeps the original stack trace, so the caller still sees the load
                // failure.
                throw;
            }
		}
	}
}
