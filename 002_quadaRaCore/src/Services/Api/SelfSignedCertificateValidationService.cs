using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// A gateway on the local network signs its own certificate, whose name rarely matches the
    /// address it is reached by. Built once at start, this service becomes the validation callback
    /// of every HTTPS request.
    /// </summary>
    public class SelfSignedCertificateValidationService : ISelfSignedCertificateValidationService
    {
        public SelfSignedCertificateValidationService()
        {
            ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
        }

        /// <summary>
        /// Valid certificates pass; otherwise only a self-signed certificate whose chain has no
        /// fault but its own untrusted root.
        /// </summary>
        public bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            if (certificate == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
                return false;

            return certificate.Subject == certificate.Issuer
                   && (chain?.ChainStatus ?? new X509ChainStatus[0]).All(status =>
                       status.Status == X509ChainStatusFlags.NoError ||
                       status.Status == X509ChainStatusFlags.UntrustedRoot);
        }
    }
}
