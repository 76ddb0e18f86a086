// Build scaffold, not part of the app: while Pages/ is left out of the build, these empty classes stand
// for the four landscape pages that CoreApp.CreateDefaultViewModelLocator names, so that CoreApp and the
// view models (which use its presentation hints) can build. Delete this file, and its line in
// quadaRa.Core.csproj, when Pages/ comes into the build.
namespace quadaRa.Core.Pages.Landscape
{
    public class WatchDoorLandscape { }
    public class CallPageLandscape { }
    public class CallDetailPageLandscape { }
}

namespace quadaRa.Core.Pages.Tablet.Landscape
{
    public class RootTabPageLandscape { }
}
