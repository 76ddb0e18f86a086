// Stand-in for Xamarin.Essentials' Connectivity: the network of this machine, reported again
// whenever an address of it changes, and read at any time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lacks the Unknown and ConstrainedInternet values that Xamarin.Essentials defines.
    /// </summary>
    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    /// <summary>
    /// Lacks the Bluetooth and WiMAX values that Xamarin.Essentials defines.
    /// </summary>
    public enum ConnectionProfile
    {
        Unknown,
        Ethernet,
        WiFi,
        Cellular
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        private static EventHandler<ConnectivityChangedEventArgs> _changed;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                if (_changed == null)
                    NetworkChange.NetworkAddressChanged += OnAddressChanged;
                _changed += value;
            }
            remove
            {
                _changed -= value;
                if (_changed == null)
                    NetworkChange.NetworkAddressChanged -= OnAddressChanged;
            }
        }

        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = UpInterfaces();
                return up.Any(IsExternal) ? NetworkAccess.Internet : up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            UpInterfaces().Where(IsExternal).Select(n => n.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
                NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet => ConnectionProfile.Ethernet,
                NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 or NetworkInterfaceType.Ppp => ConnectionProfile.Cellular,
                _ => ConnectionProfile.Unknown
            }).Distinct().ToList();

        private static List<NetworkInterface> UpInterfaces() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up)
            .ToList();

        private static bool IsExternal(NetworkInterface n) => n.NetworkInterfaceType != NetworkInterfaceType.Loopback;

        private static void OnAddressChanged(object sender, EventArgs e)
        {
            _changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }
}
