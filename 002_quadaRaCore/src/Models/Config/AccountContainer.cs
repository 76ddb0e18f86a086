/*
 * Mutable holder for account settings. The parameterless constructor leaves every field at its
 * default, while the IAccount constructor fills them from an existing account and sets ActionType
 * to Edit.
 */
using System.Security;
using quadaRa.Core.Services.Api;

namespace quadaRa.Core.Models.Config
{
    public class AccountContainer
    {
        public AccountContainer()
        {
        }

        /// <summary>
        /// account must be non-null because each field is read from it; GatewayDeviceName becomes
        /// GatewayName.
        /// </summary>
        public AccountContainer(IAccount account)
        {
            ActionType = AccountAction.Edit;
            Domain = account.Domain;
            Username = account.Username;
            Password = account.Password;
            SipPort = account.SipPort;
            GatewayName = account.GatewayDeviceName;
        }

        public AccountAction ActionType { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public SecureString Password { get; set; }
        /// <summary>
        /// Nullable, so an unset port stays null.
        /// </summary>
        public int? SipPort { get; set; }
        public string GatewayName { get; set; }
    }
}
