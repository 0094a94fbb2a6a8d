/*
 * Encrypts secrets with Windows DPAPI through ProtectedData, using the UTF-16 bytes of the text
 * and the salt as extra entropy. Decryption needs the same salt and a matching scope, or
 * ProtectedData throws a CryptographicException.
 */
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Welletec.Pilot.Common.DataProtection
{
    class WindowsDataProtector : IProtector
    {
        public byte[] Protect(SecureString secureString, DataProtectionScope scope, byte[] salt)
        {
            var data = Encoding.Unicode.GetBytes(secureString.ConvertToUnsecureString());
            return ProtectedData.Protect(data, salt, scope);
        }

        public SecureString Unprotect(byte[] encryptedData, DataProtectionScope scope, byte[] salt)
        {
            var bytes = ProtectedData.Unprotect(encryptedData, salt, scope);
            return Encoding.Unicode.GetString(bytes).ConvertToSecureString();
        }

        public string ConvertToNewDataProtector(string encryptedData, byte[] salt)
        {
            // No key migration is needed here, so the input is returned as is.
            return encryptedData;
        }
    }
}
