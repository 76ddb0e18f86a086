using quadaRa.Core.Common;

namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// What a page needs to handle the back button: whether going back is allowed, and the command
    /// that does it.
    /// </summary>
    public interface IBaseNavigationViewModel
    {
        ReactiveProperty<bool> CanGoBack { get; }
        ReactiveAsyncCommand GoBackCommand { get; }
    }
}
