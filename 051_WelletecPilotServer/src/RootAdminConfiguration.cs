/*
 * Wraps the root administrator configuration section and converts the password between two
 * encodings. Callers read and write the password as an AES-encrypted string. The section stores it
 * as base64 of bytes protected with DataProtectionScope.LocalMachine, except for the default
 * value, which is held as-is and encrypted on read.
 */
using System;
using System.Security.Cryptography;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.Server
{
    public interface IRootAdminConfiguration
    {
        string Login { get; set; }
        string Password { get; set; }
    }

    class RootAdminConfiguration : IRootAdminConfiguration
    {
        private readonly RootAdminConfigurationSection _config;

        public RootAdminConfiguration(RootAdminConfigurationSection config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            _config = config;
        }

        public string Login
        {
            get => _config.Login;
            set => _config.Login = value;
        }

        public string Password // encoded
        {
            get => GetPassword();
            set => _config.Password = SetPassword(value);
        }

        private string GetPassword()
        {
            // A stored value equal to the default, compared case-insensitively, is plain text
            // rather than base64 protected bytes, so it is encrypted directly.
            if (string.Equals(_config.Password, RootAdminConfigurationSection.DEFAULT_PASSWORD, StringComparison.InvariantCultureIgnoreCase))
                return AesEx.EncryptAes(RootAdminConfigurationSection.DEFAULT_PASSWORD);

            var decryptedBytes = Convert.FromBase64String(_config.Password);
            var secureStr = ProtectedDataEx.Unprotect(decryptedBytes, DataProtectionScope.LocalMachine);
            return AesEx.EncryptAes(secureStr.ConvertToUnsecureString());
        }

        /// <summary>
        /// Expects the AES-encrypted form that GetPassword produces, so a value read from Password
        /// can be assigned back.
        /// </summary>
        private string SetPassword(string encryptedPassword)
        {
            var secureStr = AesEx.DecryptAes(encryptedPassword).ConvertToSecureString();
            var encryptedBytes = ProtectedDataEx.Protect(secureStr, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
