/*
 * Loads the page's XAML layout when constructed and logs any load failure through the logger from
 * the MvvmCross container, so the exception never leaves the constructor.
 */
using MvvmCross;
using quadaRa.Core.Models;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.ViewModels;
using System;
using Xamarin.Forms;

namespace quadaRa.Core.Pages
{
    public partial class SmartHomePage : BaseTabContentPage<SmartHomePage, SmartHomeViewModel>
    {
        public SmartHomePage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // The constructor still completes after this, so the page can exist with a partial
                // or empty layout.
                Mvx.IoCProvider.Resolve<ILogger>().LogException(e);
            }
        }
    }
}
