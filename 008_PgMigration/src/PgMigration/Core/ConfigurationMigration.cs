/*
 * Holds the migration settings read from an XML file whose root element is Configuration, and
 * loads them with XmlSerializer. Public fields map to elements of the same name. Elements absent
 * from the file keep the values set by the constructor. The authentication mode travels through a
 * string property so the file can name it as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Core;

namespace PgMigration.Core
{
    /// <summary>
    /// Класс для хранения настроек миграции Postgres
    /// </summary>
    [Serializable]
    [XmlRoot("Configuration")]
    public class ConfigurationMigration
    {
        [System.Runtime.Serialization.OptionalField]
        public List<DatabaseParameters> Databases;

        /// <summary>
        /// XmlSerializer reads and writes the mode through this string. The setter parses the enum
        /// name case-insensitively, so an unknown name makes Enum.Parse throw and deserialization
        /// fails.
        /// </summary>
        [System.Xml.Serialization.XmlElement("AuthenticationMode")]
        public string AuthenticationModeString
        {
            get => AuthenticationMode.ToString();
            set => AuthenticationMode = (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), value, true);
        }

        [System.Runtime.Serialization.OptionalField]
        public bool IsExtendedLoggingEnabled;

        [System.Runtime.Serialization.OptionalField]
        public bool IsAutomationLoggingEnabled;

        [System.Runtime.Serialization.OptionalField]
        public bool CheckChangeCreator;

        /// <summary>
        /// Excluded from XML; it gets its value only through AuthenticationModeString or the
        /// constructor default.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public AuthenticationMode AuthenticationMode;

        [System.Runtime.Serialization.OptionalField]
        public bool IsFileReadJournalingEnabled;

        [System.Runtime.Serialization.OptionalField]
        public string RealIpHeaderName;

        [System.Runtime.Serialization.OptionalField]
        public OidcServer OidcServer;

        [System.Runtime.Serialization.OptionalField]
        public HashSet<Welletec.Pilot.DataClasses.EventKind> IgnoreUserActions;

        [System.Runtime.Serialization.OptionalField]
        public HashSet<Welletec.Pilot.DataClasses.AdminEventKind> IgnoreAdminActions;

        [System.Runtime.Serialization.OptionalField]
        public UrlHandlerServiceParameters UrlHandlerServiceParameters;

        /// <summary>
        /// These are the defaults used when the file omits an element: an empty database list,
        /// CheckChangeCreator on, and the authentication mode set to the raw enum value 15.
        /// </summary>
        public ConfigurationMigration()
        {
            Databases = new List<DatabaseParameters>();
            CheckChangeCreator = true;
            AuthenticationMode = (AuthenticationMode)15;
        }
    }

    /// <summary>
    /// Serializes configuration
    /// </summary>
    public class ConfigurationMigrationSerializer
    {
        /// <summary>
        /// Deserializes configuration
        /// </summary>
        public static ConfigurationMigration Deserialize(string settingPath)
        {
            using (var reader = new StreamReader(settingPath))
            {
                var xs = new XmlSerializer(typeof(ConfigurationMigration));
                var configuration = (ConfigurationMigration)xs.Deserialize(reader);
                reader.Close();
                return configuration;
            }
        }
    }

}
