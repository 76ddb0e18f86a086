/*
 * Declares an observable of the device's network status, which is Wi-Fi, mobile data or
 * disconnected.
 */
using System;

namespace quadaRa.Core.Services.Network
{
    public enum NetworkStatus
    {
        Wifi,
        Mobile,
        Disconnected
    }
    
    public interface INetworkStatusService
    {
        IObservable<NetworkStatus> CurrentNetworkStatus { get; }
    }
}
