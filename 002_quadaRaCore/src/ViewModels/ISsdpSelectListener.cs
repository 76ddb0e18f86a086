using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// Receives the gateway that the user picked from the list of discovered gateways.
    /// </summary>
    public interface ISsdpSelectListener
    {
        void SsdpItemSelected(SsdpViewModelItem item);
    }
}
