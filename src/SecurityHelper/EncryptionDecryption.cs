using System.Security.Cryptography;
using System.Text;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public class EncryptionDecryption
    {
        /// <summary>
        /// Makes a GUID from the first 16 bytes of the value's SHA-256 hash, so one value always
        /// gives one GUID.
        /// </summary>
        /// <param name="value">Value to derive the GUID from.</param>
        /// <returns>The GUID as text.</returns>
        public string GenerateGuid(string value)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(value));
            return new Guid(hash.AsSpan(0, 16)).ToString();
        }
    }
}
