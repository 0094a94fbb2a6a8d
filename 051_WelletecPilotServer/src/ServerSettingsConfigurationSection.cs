/*
 * Holds the server's network settings read from configuration: listening ports for the HTTP,
 * HTTPS, TCP and Mex endpoints, an on/off switch for each of the first three protocols, the host
 * address, Windows authorization and metadata. Every attribute is optional, so a missing attribute
 * reads back its DefaultValue. Attribute names match the property names exactly, and each getter
 * casts straight to the declared type, relying on the configuration system to convert the
 * attribute text.
 */
using System.Configuration;

namespace Welletec.Pilot.Server
{
    public class ServerSettingsConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The four port defaults (5545 here, then 5548, 5544 and 5546) are all different, so all
        /// listeners can run on their defaults without clashing.
        /// </summary>
        [ConfigurationProperty("HttpProtocolPort", DefaultValue = 5545, IsRequired = false)]
        public int HttpProtocolPort
        {
            get { return (int)this["HttpProtocolPort"]; }
            set { this["HttpProtocolPort"] = value; }
        }

        [ConfigurationProperty("HttpsProtocolPort", DefaultValue = 5548, IsRequired = false)]
        public int HttpsProtocolPort
        {
            get { return (int)this["HttpsProtocolPort"]; }
            set { this["HttpsProtocolPort"] = value; }
        }

        [ConfigurationProperty("TcpProtocolPort", DefaultValue = 5544, IsRequired = false)]
        public int TcpProtocolPort
        {
            get { return (int)this["TcpProtocolPort"]; }
            set { this["TcpProtocolPort"] = value; }
        }

        /// <summary>
        /// Each of the three protocol switches defaults to true, so a protocol stays enabled unless
        /// the file turns it off.
        /// </summary>
        [ConfigurationProperty("EnableHttpProtocol", DefaultValue = true, IsRequired = false)]
        public bool EnableHttpProtocol
        {
            get { return (bool)this["EnableHttpProtocol"]; }
            set { this["EnableHttpProtocol"] = value; }
        }

        [ConfigurationProperty("EnableHttpsProtocol", DefaultValue = true, IsRequired = false)]
        public bool EnableHttpsProtocol
        {
            get { return (bool)this["EnableHttpsProtocol"]; }
            set { this["EnableHttpsProtocol"] = value; }
        }

        [ConfigurationProperty("EnableTcpProtocol", DefaultValue = true, IsRequired = false)]
        public bool EnableTcpProtocol
        {
            get { return (bool)this["EnableTcpProtocol"]; }
            set { this["EnableTcpProtocol"] = value; }
        }

        [ConfigurationProperty("Host", DefaultValue = "0.0.0.0", IsRequired = false)]
        public string Host
        {
            get { return (string)this["Host"]; }
            set { this["Host"] = value; }
        }

        [ConfigurationProperty("UseWindowsAuthorization", DefaultValue = true, IsRequired = false)]
        public bool UseWindowsAuthorization
        {
            get { return (bool)this["UseWindowsAuthorization"]; }
            set { this["UseWindowsAuthorization"] = value; }
        }

        /// <summary>
        /// EnableMetadata is a separate switch from MexProtocolPort below, and it also defaults to
        /// true.
        /// </summary>
        [ConfigurationProperty("EnableMetadata", DefaultValue = true, IsRequired = false)]
        public bool EnableMetadata
        {
            get { return (bool)this["EnableMetadata"]; }
            set { this["EnableMetadata"] = value; }
        }

        [ConfigurationProperty("MexProtocolPort", DefaultValue = 5546, IsRequired = false)]
        public int MexProtocolPort
        {
            get { return (int)this["MexProtocolPort"]; }
            set { this["MexProtocolPort"] = value; }
        }
    }
}
