/*
 * Describes one gateway login as read-only data: credentials, SIP settings and client, API address
 * and certificate, gateway identity and version, features, and last known status. Accounts are
 * disposable, so whoever holds one releases it.
 */
using IPClient.Interfaces;
using quadaRa.Core.Services.Sip;
using System;
using System.Security;

namespace quadaRa.Core.Services.Api
{
    [Flags]
    public enum AccountStatus
    {
        /// <summary>
        /// Online is zero, the value with no offline bit set, while the other values combine:
        /// ApiOffline | SipOffline is 2 + 4 = 6. Test for Online by comparing with zero, because
        /// HasFlag(Online) is true for every value.
        /// </summary>
        Online = 0,
        Inactive = 1,
        ApiOffline = 2,
        SipOffline = 4,
        PaketBoxOffline = 8
    }

    public interface IAccount : IDisposable
    {
        public string Domain { get; }
        public string Username { get; }
        public SecureString Password { get; }
        public int? SipPort { get; }
        public string SipUid { get; }
        public Feature[] Features { get; }
        public ISipClient? SipClient { get; }
        public string ApiBaseUrl { get; }
        public Version? GatewayVersion { get; }
        public string GatewayDeviceId { get; }
        public string GatewayDeviceName { get; }
        public bool IsDemoAccount { get; }
        public string GatewayDeviceType { get; }

        public bool IsActive { get; }
        public bool? DidConfirmOldSoftwareVersion { get; }
        public byte[]? ApiCertificate { get; }
        public string? LastUsedCameraId { get; }
        public AccountStatus LastStatus { get; }
    }
}
