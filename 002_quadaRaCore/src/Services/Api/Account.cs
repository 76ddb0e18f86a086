using System;
using System.Security;
using IPClient.Interfaces;
using Newtonsoft.Json;
using quadaRa.Core.Converter.Json;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// Login data and gateway details of one account, stored with the settings. Two accounts are
    /// equal when domain, username and password are.
    /// </summary>
    public class Account : IAccount
    {
        public const string DemoDomain = "demo-gateway.example";

        [JsonConstructor]
        private Account()
        {
        }

        public Account(string domain, string username, SecureString password)
        {
            Domain = domain;
            Username = username;
            Password = password;
        }

        [JsonProperty]
        public string Domain { get; private set; }

        [JsonProperty]
        public string Username { get; private set; }

        [JsonIgnore]
        public SecureString Password { get; private set; }

        /// <summary>
        /// The password as it is stored with the settings.
        /// </summary>
        [JsonProperty(nameof(Password))]
        private string StoredPassword
        {
            get => Password?.AsString();
            set => Password = value?.AsSecureString();
        }

        public int? SipPort { get; set; }
        public string SipUid { get; set; }
        public Feature[] Features { get; set; }

        [JsonIgnore]
        public ISipClient SipClient { get; set; }

        [JsonIgnore]
        public string ApiBaseUrl => Domain.CreateApiBaseUrl("/api/v1");

        [JsonConverter(typeof(StringVersionConverter))]
        public Version GatewayVersion { get; set; }

        public string GatewayDeviceId { get; set; }
        public string GatewayDeviceName { get; set; }
        public string GatewayDeviceType { get; set; }

        [JsonIgnore]
        public bool IsDemoAccount => DomainConverter.DomainsEqual(Domain, DemoDomain);

        /// <summary>
        /// A new account is active, so that Verify checks the status of the gateway's services;
        /// a stored account keeps the value it was saved with.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public bool? DidConfirmOldSoftwareVersion { get; set; }
        public byte[] ApiCertificate { get; set; }
        public string LastUsedCameraId { get; set; }

        /// <summary>
        /// The status of this run: not stored, so that a loaded account starts offline and is logged in again.
        /// </summary>
        [JsonIgnore]
        public AccountStatus LastStatus { get; set; } = AccountStatus.ApiOffline;

        public override bool Equals(object obj)
        {
            return obj is IAccount other
                   && this.HasSameCredentials(other.Domain, other.Username)
                   && Password?.AsString() == other.Password?.AsString();
        }

        public override int GetHashCode()
        {
            return (Domain == null ? "" : DomainConverter.ConvertToDomain(Domain), Username).GetHashCode();
        }

        /// <summary>
        /// Disposes the SIP client of the account.
        /// </summary>
        public void Dispose()
        {
            SipClient?.Dispose();
        }
    }
}
