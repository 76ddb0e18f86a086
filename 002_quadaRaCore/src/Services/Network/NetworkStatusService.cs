/*
 * Converts Xamarin.Essentials connectivity events into a three-state NetworkStatus stream
 * (Disconnected, Mobile, Wifi) held in a replaying BehaviorSubject. The constructor subscribes to
 * ConnectivityChanged and then runs the same handler once with the current access and profiles, so
 * the subject holds real state before the first subscriber arrives. The handler pushes a value
 * only when the newly computed state differs from the stored one, so subscribers see changes and
 * no repeats.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Network
{
    public class NetworkStatusService : INetworkStatusService
    {
        /// <summary>
        /// Set from the current connectivity when the service is created; subscribers get the
        /// latest value right away.
        /// </summary>
        private readonly BehaviorSubject<NetworkStatus> _currentNetworkStatus = new BehaviorSubject<NetworkStatus>(NetworkStatus.Disconnected);
        public IObservable<NetworkStatus> CurrentNetworkStatus => _currentNetworkStatus;
        
        public NetworkStatusService()
        {
            // Subscribing before seeding means a change that arrives during construction is still
            // handled, not lost between the read and the subscription.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            Connectivity_ConnectivityChanged(this, new ConnectivityChangedEventArgs(Connectivity.NetworkAccess, Connectivity.ConnectionProfiles));
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var networkStatus = e.NetworkAccess;
            var profiles = e.ConnectionProfiles.ToList();

            // Any access other than full Internet, such as Local or ConstrainedInternet, counts as
            // Disconnected.
            if (networkStatus != NetworkAccess.Internet)
            {
                if (_currentNetworkStatus.Value != NetworkStatus.Disconnected)
                {
                    _currentNetworkStatus.OnNext(NetworkStatus.Disconnected);
                }

                return;
            }
            
            // Mobile only when Cellular is the sole profile: [Cellular, WiFi] gives Wifi, and so
            // do [Ethernet] or an empty profile list while Internet is reported.
            if (profiles.Count == 1 && profiles.First() == ConnectionProfile.Cellular)
            {
                if (_currentNetworkStatus.Value != NetworkStatus.Mobile)
                {
                    _currentNetworkStatus.OnNext(NetworkStatus.Mobile);
                }
                    
                return;
            }

            if (_currentNetworkStatus.Value != NetworkStatus.Wifi)
            {
                _currentNetworkStatus.OnNext(NetworkStatus.Wifi);
            }
        }
    }
}
