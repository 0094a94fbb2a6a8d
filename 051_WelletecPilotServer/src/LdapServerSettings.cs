/*
 * Loads the LDAP attribute-mapping configuration from an XML file once, at construction, and keeps
 * that single object in memory. Callers change the shared Configuration instance and then call
 * Save, which writes the same object back over the file. If the file is missing, the defaults set
 * by the Parameters constructor are used, and nothing is written until Save runs. Reads and writes
 * go through one lock, so a save and a load on the same instance never interleave.
 */
using System;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server
{
    public class LdapServerSettings : ILdapServerSettings
    {
        private readonly string _ldapServerSettingsFileName;
        private readonly LdapXmlConfiguration _configuration;
        private readonly object _locker = new ();
        /// <summary>
        /// Extra types passed to every XmlSerializer built here, alongside LdapXmlConfiguration as
        /// the root type.
        /// </summary>
        private readonly Type[] _types = new[]
            {
                typeof (LdapXmlConfiguration),
                typeof (Parameters)
            };

        public LdapServerSettings(string ldapServerSettingsFileName)
        {
            // The file is read right here, so a malformed XML file makes the constructor throw.
            _ldapServerSettingsFileName = ldapServerSettingsFileName ?? throw new ArgumentNullException("ldapServerSettingsFileName");
            _configuration = Deserialize();
        }

        public LdapXmlConfiguration Configuration => _configuration;

        public void Save()
        {
            Serialize(_configuration);
        }

        /// <summary>
        /// File.Create truncates an existing file, so each save fully replaces the previous
        /// contents rather than appending.
        /// </summary>
        private void Serialize(LdapXmlConfiguration obj)
        {
            lock (_locker)
            {
                var xmlSer = new XmlSerializer(typeof(LdapXmlConfiguration), _types);
                using (var fs = System.IO.File.Create(_ldapServerSettingsFileName))
                {
                    xmlSer.Serialize(fs, obj);
                }
            }
        }

        private LdapXmlConfiguration Deserialize()
        {
            lock (_locker)
            {
                var xmlSer = new XmlSerializer(typeof(LdapXmlConfiguration), _types);
                // A missing file is not an error; the fresh object holds the default Parameters.
                if (!System.IO.File.Exists(_ldapServerSettingsFileName))
                {
                    return new LdapXmlConfiguration();
                }
                var sr = new System.IO.StreamReader(_ldapServerSettingsFileName);
                var configuration = (LdapXmlConfiguration)xmlSer.Deserialize(sr);
                sr.Close();
                return configuration;
            }
        }
    }

    /// <summary>
    /// Class represents params to upload users and create ou tree
    /// </summary>
    [Serializable]
    public class LdapXmlConfiguration
    {
        /// <summary>
        /// A public field, so XmlSerializer writes it as a child element, while the properties of
        /// Parameters become XML attributes on that element.
        /// </summary>
        public Parameters Parameters;

        public LdapXmlConfiguration()
        {
            Parameters = new Parameters();
        }
    }

    /// <summary>
    /// Class represents parameters obtained from LDAP server to upload users
    /// </summary>
    public class Parameters
    {
        public const int DEFAULT_MAX_SEARCH_RESULTS = 1000;

        /// <summary>
        /// XmlSerializer calls this constructor before reading, so any attribute absent from the
        /// file keeps its default here. For example, a file without a Scope attribute still yields
        /// One and MaxSearchResults 1000. The string defaults are common LDAP attribute names such
        /// as uid and cn.
        /// </summary>
        public Parameters()
        {
            Login = "uid";
            DisplayName = "cn";
            Position = "title";
            Mail = "mail";
            Phone = "telephoneNumber";
            Scope = LdapScope.One;
            AccountLock = "nsAccountLock";
            Filter = string.Empty;
            DistinguishedName = "DistinguishedName";
            MaxSearchResults = DEFAULT_MAX_SEARCH_RESULTS;
        }

        /// <summary>
        /// User login
        /// </summary>
        [XmlAttribute]
        public string Login { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// User position in company
        /// </summary>
        [XmlAttribute]
        public string Position { get; set; }

        /// <summary>
        /// User E-Mail
        /// </summary>
        [XmlAttribute]
        public string Mail { get; set; }

        /// <summary>
        /// User telephone number
        /// </summary>
        [XmlAttribute]
        public string Phone { get; set; }

        /// <summary>
        /// Account locked
        /// </summary>
        [XmlAttribute]
        public string AccountLock { get; set; }

        /// <summary>
        /// Parameter to determine will organization structure follow the structure of LDAP. 
        /// </summary>
        [XmlAttribute]
        public LdapScope Scope { get; set; }

        /// <summary>
        /// Filter for search on LDAP server
        /// </summary>
        [XmlAttribute]
        public string Filter { get; set; }

        [XmlAttribute]
        public string DistinguishedName { get; set; }

        /// <summary>
        /// Max search results
        /// </summary>
        /// <remarks>
        /// https://msdn.microsoft.com/en-us/library/bb332056.aspx#results
        /// </remarks>
        [XmlAttribute]
        public int MaxSearchResults { get; set; }
    }

    /// <summary>
    /// Exposes the live configuration object and a way to persist it, without revealing the file
    /// path.
    /// </summary>
    public interface ILdapServerSettings
    {
        LdapXmlConfiguration Configuration { get; }
        void Save();
    }

    /// <summary>
    /// The XmlEnum names store scopes as base, one and sub, so the file holds these lowercase words
    /// and any other text fails deserialization.
    /// </summary>
    [Serializable]
    public enum LdapScope
    {
        [XmlEnum(Name = "base")]
        Base,

        [XmlEnum(Name = "one")]
        One,

        [XmlEnum(Name = "sub")]
        Sub
    }
}
