/*
 * Loads the landscape page's XAML at runtime, binds its named Root and OptionsLayout elements to
 * fields, and supplies a template that builds camera cells.
 */
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using Xamarin.Forms;


namespace quadaRa.Core.Pages.Landscape
{
	public partial class WatchDoorLandscape : BaseContentPage<WatchDoorLandscape, WatchDoorViewModel>
	{
        void __InitComponentRuntime ()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::quadaRa.Core.Pages.Landscape.WatchDoorLandscape));
            // Must follow LoadFromXaml, since named elements exist only once the XAML is loaded.
            Root = global::Xamarin.Forms.NameScopeExtensions.FindByName<BaseContentPage<global::quadaRa.Core.Pages.Landscape.WatchDoorLandscape, global::quadaRa.Core.ViewModels.WatchDoorViewModel>> (this, "Root");
            OptionsLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::quadaRa.Core.Views.WrapLayout> (this, "OptionsLayout");
        }

        DataTemplate CreateCameraCellTemplate ()
        {
            // The factory runs per cell, so each item gets its own CameraViewCell.
            return new DataTemplate (() => new CameraViewCell ());
        }
	}
}
