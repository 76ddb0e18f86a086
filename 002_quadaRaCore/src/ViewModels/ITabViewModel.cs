using quadaRa.Core.Common;

namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// A view model shown as one tab of the root tab page; the page sets IsTabSelected when the
    /// selected tab changes.
    /// </summary>
    public interface ITabViewModel
    {
        ReactiveProperty<bool> IsTabSelected { get; }
    }
}
