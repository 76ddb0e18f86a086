/*
 * Declares a certificate check whose signature matches .NET's RemoteCertificateValidationCallback,
 * so it can be passed wherever TLS validates server certificates.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace quadaRa.Core.Services.Api
{
    public interface ISelfSignedCertificateValidationService
    {
        bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
    }
}
