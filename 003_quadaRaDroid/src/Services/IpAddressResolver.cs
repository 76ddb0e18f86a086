using Android.App;
using Android.Content;
using Android.Net.Wifi;
using quadaRa.Core.Services.Logger;
using quadaRa.Shared.Native.Services.Network;

namespace quadaRa.Droid.Services
{
    public class IpAddressResolver : BaseIpAddressResolver
    {
        public IpAddressResolver(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// The phone's address on the Wi-Fi network. WifiInfo packs it into an int with the first
        /// byte lowest, so 192.168.0.5 reads as 0x0500A8C0.
        /// </summary>
        public override string ResolveHostIpAddress()
        {
            var wifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            var ip = wifiManager.ConnectionInfo.IpAddress;
            return $"{ip & 0xff}.{(ip >> 8) & 0xff}.{(ip >> 16) & 0xff}.{(ip >> 24) & 0xff}";
        }
    }
}
