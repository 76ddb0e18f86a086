/*
 * List item for a gateway found by SSDP discovery. It shows the serial number, name, domain and a
 * GATEWAY n label built from the position passed in, and selecting it calls the listener with this
 * item.
 */
using quadaRa.Core.Model.Ssdp;
using MvvmCross.ViewModels;
using MvvmCross.Commands;

using quadaRa.Core.Models.Ssdp.Setup;


namespace quadaRa.Core.ViewModels.Items
{
    public class SsdpViewModelItem : BaseItemViewModel<SsdpItem>
    {
        ISsdpSelectListener _ssdpItemListener;
        int _gatewayListNumber;
        public string SerialNumber => Item.SerialNumber;
        /// <summary>
        /// For example, position 2 gives GATEWAY 2.
        /// </summary>
        public string GatewayListNumber => $"GATEWAY {_gatewayListNumber}";
        public string FriendlyName => Item.FriendlyName;
        public string Domain => Item.Domain;

        public MvxCommand SelectGatewayCommand { get; private set; }

        bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            // The change is raised on every set, even when the value stays the same.
            set { _isLoading = value; RaisePropertyChanged(() => IsLoading); }
        }

        public SsdpViewModelItem(ISsdpSelectListener ssdpItemListener, SsdpItem item, int gatewayListNumber) : base(item)
        {
            _ssdpItemListener = ssdpItemListener;
            _gatewayListNumber = gatewayListNumber;
            IsLoading = false;


            SelectGatewayCommand = new MvxCommand(() => { ssdpItemListener.SsdpItemSelected(this); });
        }
    }
}
