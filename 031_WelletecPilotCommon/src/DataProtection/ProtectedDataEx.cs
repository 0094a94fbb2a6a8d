/*
 * Extension methods that serve as the entry point for encrypting secrets. Each call gets a
 * platform protector from the factory and passes it one fixed salt, so data can be decrypted only
 * by code that uses the same salt.
 */
using System.Security.Cryptography;
using System.Security;
using System.Text;

namespace Welletec.Pilot.Common.DataProtection
{
    public static class ProtectedDataEx
    {
        static readonly byte[] Salt = Encoding.Unicode.GetBytes("SALT_PLACEHOLDER");

        static readonly IProtectorFactory ProtectorFactory = new ProtectorFactory();

        public static byte[] Protect(this SecureString input, DataProtectionScope scope)
        {
            // Null input maps to an empty array, and Unprotect maps an empty array back to an
            // empty SecureString, so a missing secret survives a round trip as empty.
            if (input == null) return new byte[0];
            var protector = ProtectorFactory.GetDataProtector();
            return protector.Protect(input, scope, Salt);
        }

        public static SecureString Unprotect(this byte[] encryptedData, DataProtectionScope scope)
        {
            if (encryptedData == null) return new SecureString();
            if (encryptedData.Length == 0) return new SecureString();
            var protector = ProtectorFactory.GetDataProtector();

            try
            {
                return protector.Unprotect(encryptedData, scope, Salt);
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        public static string ConvertToNewDataProtector(this string encryptedData)
        {
            // Null returns an empty string; on Windows the protector hands the input back
            // unchanged.
            if (encryptedData is null) return string.Empty;
            var protector = ProtectorFactory.GetDataProtector();
            return protector.ConvertToNewDataProtector(encryptedData, Salt);
        }
    }
}
