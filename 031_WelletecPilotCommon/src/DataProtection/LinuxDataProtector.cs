/*
 * Encrypts secrets with ASP.NET Core Data Protection on platforms other than Windows. The plain
 * text gets the salt, decoded as UTF-16, appended to it; it is then protected as a string and
 * returned as that string's UTF-16 bytes, and Unprotect reverses each step and cuts the suffix
 * off. A second method moves data protected with keys from a fixed directory over to the default
 * provider.
 */
using System;
using System.Security;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using log4net;
using Microsoft.AspNetCore.DataProtection;

namespace Welletec.Pilot.Common.DataProtection
{
    class LinuxDataProtector : IProtector
    {
        /// <summary>
        /// Builds a new provider keyed to the product name, with a fixed purpose string, on each
        /// call. Unprotect succeeds only with the same application name, purpose and key ring that
        /// Protect used.
        /// </summary>
        private static IDataProtector GetDataProtector()
        {
            var serviceProvider = DataProtectionProvider.Create(SpecialDirectoryProvider.ProductName);
            return serviceProvider.CreateProtector("ProtectDataPurpose");
        }

        public byte[] Protect(SecureString secureString, DataProtectionScope scope, byte[] salt)
        {
            if (secureString == null) return new byte[0];

            var dataProtector = GetDataProtector();

            var protectedData = dataProtector.Protect(secureString.ConvertToUnsecureString() + Encoding.Unicode.GetString(salt));
            return Encoding.Unicode.GetBytes(protectedData);
        }

        public SecureString Unprotect(byte[] encryptedData, DataProtectionScope scope, byte[] salt)
        {
            var dataProtector = GetDataProtector();

            var stringFromEncryptedData = Encoding.Unicode.GetString(encryptedData);
            var unprotectedData = dataProtector.Unprotect(stringFromEncryptedData);
            // Drops as many trailing characters as the salt string has. With an n-character salt,
            // protecting abc stores abc plus n characters, and this line removes those n again.
            return (unprotectedData.Remove(unprotectedData.Length - Encoding.Unicode.GetString(salt).Length)).ConvertToSecureString();
        }

        public string ConvertToNewDataProtector(string encryptedData, byte[] salt)
        {
            var directory = new DirectoryInfo("/usr/share/WELLETEC/.aspnet/DataProtection-Keys");
            var data = Convert.FromBase64String(encryptedData);
            var serviceProvider = DataProtectionProvider.Create(directory);
            var oldProtector = serviceProvider.CreateProtector("ProtectDataPurpose");

            string unencryptedData;
            try
            {
                unencryptedData = oldProtector.Unprotect(Encoding.Unicode.GetString(data));
            }
            catch (Exception e)
            {
                // A failure is logged at Info level and rethrown to the caller.
                LogManager.GetLogger(typeof(LinuxDataProtector)).Info($"Convertation to new DataProtector failed. Exception: {e}");
                throw;
            }
            // The decrypted text is taken whole, and the salt is appended afterwards so the result
            // has the layout Unprotect expects.
            var saltedString = unencryptedData + Encoding.Unicode.GetString(salt);

            var dataProtector = GetDataProtector();
            var protectedNewString = dataProtector.Protect(saltedString);
            // Returns Base64 of the UTF-16 bytes, the same text form the input was read from.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(protectedNewString));
        }
    }
}
