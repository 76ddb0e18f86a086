using quadaRa.Core.ViewModels;

namespace quadaRa.Core.Pages.Landscape
{
    public partial class WatchDoorPage : BaseContentPage<WatchDoorPage, WatchDoorViewModel>
    {

    }
}
