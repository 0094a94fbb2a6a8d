using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Names of the directory attributes read for each user, with common LDAP attribute names as
    /// defaults.
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// Limits the number of entries a directory search returns unless set otherwise.
        /// </summary>
        public const int DEFAULT_MAX_SEARCH_RESULTS = 1000;

        public Parameters()
        {
            Login = "uid";
            DisplayName = "cn";
            FullName = "cn";
            Position = "title";
            Mail = "mail";
            Phone = "telephoneNumber";
            Scope = LdapScope.Sub;
            // The attribute whose value marks an account as locked.
            AccountLock = "nsAccountLock";
            Filter = string.Empty;
            DistinguishedName = "DistinguishedName";
            MaxSearchResults = DEFAULT_MAX_SEARCH_RESULTS;
        }

        [XmlAttribute]
        public string Login { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string FullName { get; set; }

        [XmlAttribute]
        public string Position { get; set; }

        [XmlAttribute]
        public string Mail { get; set; }

        [XmlAttribute]
        public string Phone { get; set; }

        [XmlAttribute]
        public string AccountLock { get; set; }

        [XmlAttribute]
        public LdapScope Scope { get; set; }

        [XmlAttribute]
        public string Filter { get; set; }

        [XmlAttribute]
        public string DistinguishedName { get; set; }

        [XmlAttribute]
        public int MaxSearchResults { get; set; }
    }
}
