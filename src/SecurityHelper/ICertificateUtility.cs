using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// Checks server certificates and the signers of downloaded files.
    /// </summary>
    public interface ICertificateUtility
    {
        /// <summary>
        /// Checks a server's certificate.
        /// </summary>
        /// <param name="certificate">The server's certificate.</param>
        /// <param name="sslPolicyErrors">Errors found while checking it.</param>
        /// <returns>True when there are no policy errors.</returns>
        bool ValidateUrlCertificate(X509Certificate2 certificate, SslPolicyErrors sslPolicyErrors);

        /// <summary>
        /// Checks that a file is signed by one of the allowed signers.
        /// </summary>
        /// <param name="filePath">File to check.</param>
        /// <param name="certificateSubjectList">Allowed signer names.</param>
        /// <returns>True when a valid signature names an allowed signer.</returns>
        bool ValidateFileCertificate(string filePath, List<string> certificateSubjectList);
    }
}
