/*
 * Connection settings and token holders keep each secret as a SecureString in memory and expose a
 * byte[] twin of it, encrypted for the current user through the ProtectedDataEx extensions, so a
 * serializer can store the encrypted bytes. ConnectionParams adds proxy settings to the base set,
 * and Tokens carries an access and refresh token pair in the same way.
 */
using System;
using System.Security;
using Welletec.Pilot.Common.DataProtection;
using System.Security.Cryptography;

namespace Welletec.Pilot.Common.Connection
{
    [Serializable]
    public class ConnectionParamsBase
    {
        /// <summary>
        /// Gives every property a non-null start value, so string checks and Protect calls work on
        /// a fresh instance.
        /// </summary>
        public ConnectionParamsBase()
        {
            UserName = string.Empty;
            Password = new SecureString();
            Server = string.Empty;
            DefaultAuthTab = AuthTabType.None;
        }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        /// <summary>
        /// Reading encrypts Password on each access. A null Password yields an empty array, and
        /// assigning null or an empty array yields an empty SecureString rather than null.
        /// </summary>
        public byte[] SafePassword
        {
            get => Password.Protect(DataProtectionScope.CurrentUser);
            set => Password = value.Unprotect(DataProtectionScope.CurrentUser);
        }

        public string Server { get; set; }

        public bool UseOidc { get; set; }

        public AuthTabType DefaultAuthTab { get; set; }
    }

    [Serializable]
    public class ConnectionParams : ConnectionParamsBase
    {
        public ConnectionParams()
        {
            // Created here so IsValid can read Proxy members without a null check.
            Proxy = new ProxyParams();
            NeedSavePassword = true;
        }

        public ProxyParams Proxy { get; set; }

        public bool NeedSavePassword { get; set; }

        public override string ToString()
        {
            return Server;
        }
    }

    [Serializable]
    public class Tokens
    {
        /// <summary>
        /// One shared instance whose tokens are both null, so its Safe properties return empty
        /// arrays.
        /// </summary>
        public static Tokens Empty = new Tokens();

        public static Tokens Create(string accessToken, string refreshToken) =>
            new Tokens { AccessToken = accessToken.ConvertToSecureString(), RefreshToken = refreshToken.ConvertToSecureString() };

        public SecureString AccessToken { get; set; }

        public byte[] SafeAccessToken
        {
            get => AccessToken.Protect(DataProtectionScope.CurrentUser);
            set => AccessToken = value.Unprotect(DataProtectionScope.CurrentUser);
        }

        public SecureString RefreshToken { get; set; }

        public byte[] SafeRefreshToken
        {
            get => RefreshToken.Protect(DataProtectionScope.CurrentUser);
            set => RefreshToken = value.Unprotect(DataProtectionScope.CurrentUser);
        }
    }
}
