/*
 * Describes a directory server connection for the XML configuration: URL, bind account, TLS and
 * VLV switches, and attribute names in Parameters. The password stays in memory as a SecureString.
 * It reaches XML only through SafePassword, which protects it with machine-scope data protection
 * when written and unprotects it when read.
 */
using System.Security;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class LdapServer : ILdapServer, IClonableTo<ILdapServer>
    {
        public LdapServer()
        {
            Parameters = new Parameters();
        }

        [XmlAttribute]
        public string Url { get; set; }

        [XmlAttribute]
        public string UserId { get; set; }

        [XmlIgnore]
        public SecureString Password { get; set; }

        /// <summary>
        /// Each read builds a new protected byte array from the current Password. XmlSerializer
        /// writes byte arrays as base64 text.
        /// </summary>
        [XmlAttribute]
        public byte[] SafePassword
        {
            get
            {
                return ProtectedDataEx.Protect(Password, System.Security.Cryptography.DataProtectionScope.LocalMachine);
            }
            set
            {
                Password = ProtectedDataEx.Unprotect(value, System.Security.Cryptography.DataProtectionScope.LocalMachine);
            }
        }

        [XmlAttribute]
        public bool EnableSsl { get; set; }

        [XmlAttribute]
        public string SslThumbprint { get; set; }

        [XmlAttribute]
        public bool UseVlv { get; set; }

        public Parameters Parameters { get; set; }

        /// <summary>
        /// The password goes through SafePassword, so the clone gets its own SecureString.
        /// Parameters is rebuilt field by field, so editing the clone's attribute names leaves this
        /// instance unchanged.
        /// </summary>
        public ILdapServer Clone()
        {
            return new LdapServer
            {
                Url = Url,
                UserId = UserId,
                EnableSsl = EnableSsl,
                SafePassword = SafePassword,
                SslThumbprint = SslThumbprint,
                UseVlv = UseVlv,
                Parameters = new Parameters
                {
                    Login = Parameters.Login,
                    DisplayName = Parameters.DisplayName,
                    FullName = Parameters.FullName,
                    Position = Parameters.Position,
                    Mail = Parameters.Mail,
                    Phone = Parameters.Phone,
                    Scope = Parameters.Scope,
                    AccountLock = Parameters.AccountLock,
                    Filter = Parameters.Filter,
                    DistinguishedName = Parameters.DistinguishedName,
                    MaxSearchResults = Parameters.MaxSearchResults
                }
            };
        }

        /// <summary>
        /// The stored secret is AES-encrypted text. This unwraps the SecureString and decrypts it
        /// through AesEx to return the usable password.
        /// </summary>
        public string GetPassword()
        {
            return AesEx.DecryptAes(Password.ConvertToUnsecureString());
        }
    }
}
