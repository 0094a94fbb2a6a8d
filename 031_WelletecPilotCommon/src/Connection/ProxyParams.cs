/*
 * Proxy settings for a connection. XmlSerializer skips the SecureString password and writes the
 * SafePassword bytes instead, which are encrypted for the current user, so the plain password is
 * not written to the XML.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using Welletec.Pilot.Common.DataProtection;
using System.Security.Cryptography;

namespace Welletec.Pilot.Common.Connection
{
    [Serializable]
    public class ProxyParams
    {
        public bool IsRequired { get; set; }

        public string Url { get; set; }

        public int Port { get; set; }

        public bool IsAuthRequired { get; set; }

        public string UserName { get; set; }

        [XmlIgnore]
        public SecureString Password { get; set; }

        [XmlElement]
        public byte[] SafePassword
        {
            get => Password.Protect(DataProtectionScope.CurrentUser);
            set => Password = value.Unprotect(DataProtectionScope.CurrentUser);
        }
    }
}
