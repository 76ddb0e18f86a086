/*
 * View model for the parcel-box tutorial page, which has no state or commands of its own and only
 * enables back navigation.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace quadaRa.Core.ViewModels
{
    public class PacketBoxTutorialViewModel : BaseNavigationViewModel
    {
        public PacketBoxTutorialViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            CanGoBack.Value = true;
        }
    }
}
