using System.Security;
using System.Security.Cryptography;

namespace Welletec.Pilot.Common.DataProtection
{
    /// <summary>
    /// Encrypts secrets for local storage; the salt must be the same for Protect and Unprotect.
    /// </summary>
    interface IProtector
    {
        byte[] Protect(SecureString secureString, DataProtectionScope scope, byte[] salt);
        SecureString Unprotect(byte[] encryptedData, DataProtectionScope scope, byte[] salt);
        string ConvertToNewDataProtector(string encryptedData, byte[] salt);
    }
}
