using Torritix.SupportAssist.Client.Logger;
using System.IO;
using System.Net.Security;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public class CertificateUtility : ICertificateUtility
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(CertificateUtility));

        /// <summary>
        /// Checks a server's certificate.
        /// </summary>
        /// <returns>True when there are no policy errors.</returns>
        public bool ValidateUrlCertificate(X509Certificate2 certificate, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            logger.Error($"Server certificate refused ({sslPolicyErrors}): {certificate?.Subject}");
            return false;
        }

        /// <summary>
        /// Checks the embedded Authenticode signature of a PE file against the allowed signer names.
        /// </summary>
        /// <returns>True when the signature is valid and its signer's name is in the list.</returns>
        public bool ValidateFileCertificate(string filePath, List<string> certificateSubjectList)
        {
            try
            {
                byte[] signature;
                using (FileStream stream = File.OpenRead(filePath))
                using (PEReader reader = new(stream))
                {
                    DirectoryEntry table = reader.PEHeaders.PEHeader.CertificateTableDirectory;
                    if (table.Size <= 8)
                    {
                        logger.Error($"File is not signed: {filePath}");
                        return false;
                    }
                    // The directory holds a file offset; the WIN_CERTIFICATE starts with its
                    // length (4 bytes), revision and type (2 bytes each), then the PKCS#7 data.
                    byte[] certificate = new byte[table.Size];
                    stream.Position = table.RelativeVirtualAddress;
                    stream.ReadExactly(certificate);
                    int length = BitConverter.ToInt32(certificate, 0);
                    signature = certificate[8..length];
                }

                SignedCms signedCms = new();
                signedCms.Decode(signature);
                signedCms.CheckSignature(true);
                string signer = signedCms.SignerInfos[0].Certificate.GetNameInfo(X509NameType.SimpleName, false);
                if (certificateSubjectList.Any(subject => string.Equals(subject, signer, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
                logger.Error($"File signer {signer} is not allowed: {filePath}");
            }
            catch (Exception ex)
            {
                logger.Error($"Failed to validate the signature of {filePath}: {ex.Message}");
            }
            return false;
        }
    }
}
