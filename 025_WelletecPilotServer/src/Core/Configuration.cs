/*
 * Holds the whole server configuration: ports, databases, administrators, directory and OIDC login
 * settings, logging switches and messaging endpoints. It is marked [Serializable] and also shaped
 * for XmlSerializer. OptionalField lets older binary streams that lack later fields still load.
 * XmlIgnore fields are either kept only in memory or exposed through string wrappers. Plain and Pg
 * variants of administrators, LDAP server and attribute mapping sit side by side. The Get methods
 * create a missing section on first request and store it, so later callers see the same instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// VersionAdded marks the format version that introduced the field, so binary
        /// deserialization of an older stream leaves the field at its default instead of failing.
        /// New configurations start at Version 6.
        /// </summary>
        [OptionalField(VersionAdded = 1)]
        public int Version;
        public ServerParamaters ServerParamaters;
        public string DatabasesDefaultFolder;
        public List<DatabaseParameters> Databases;
        public List<ServerAdministrator> Administrators;
        [OptionalField(VersionAdded = 2)]
        public TextSearchServer TextSearchServer;
        [OptionalField(VersionAdded = 3)] public LdapServer LdapServer;
        [OptionalField] public OidcServer OidcServer;
        [OptionalField]
        public bool IsExtendedLoggingEnabled;
        [OptionalField]
        public bool IsAutomationLoggingEnabled;
        [OptionalField]
        public bool IsSnapshotEnabled;
        [OptionalField]
        public bool CheckChangeCreator;
        [OptionalField]
        public bool IsFileReadJournalingEnabled;
        [OptionalField]
        public bool EnableCSharpScriptDebug;
        [OptionalField]
        public List<ServerAdministratorPg> AdministratorsPg;
        [OptionalField]
        public LdapServerPg LdapServerPg;
        [OptionalField]
        public RedisConnectionString RedisConnectionString;
        [OptionalField]
        public RabbitConfig RabbitMqConfig;
        [OptionalField]
        public string RealIpHeaderName;
        [OptionalField]
        public string DefaultDbName;
        /// <summary>
        /// Not written to XML. When true, ShouldSerializeVersion and
        /// ShouldSerializeServerParamaters suppress those two members.
        /// </summary>
        [XmlIgnore]
        public bool IsScalabeMode;
        [OptionalField]
        public ADAttributesMapping ADAttributesMapping;
        [OptionalField]
        public ADAttributesMappingPg ADAttributesMappingPg;

        [OptionalField]
        public HashSet<EventKind> IgnoreUserActionsLogging;

        [OptionalField]
        public HashSet<AdminEventKind> IgnoreAdminActionsLogging;

        [OptionalField]
        public bool AreParallelChangesDisabled;

        /// <summary>
        /// Kept out of XML directly; AuthenticationModeString carries it under the element name
        /// AuthenticationMode.
        /// </summary>
        [XmlIgnore]
        public AuthenticationMode AuthenticationMode;

        [OptionalField]
        public UrlHandlerServiceParameters UrlHandlerServiceParameters;

        [OptionalField]
        public InputLimitsParameters InputLimits;

        public Configuration()
        {
            Version = 6;
            ServerParamaters = new ServerParamaters();
            DatabasesDefaultFolder = SpecialDirectoryProvider.ServerDatabasesDirectory;
            Databases = new List<DatabaseParameters>();
            Administrators = new List<ServerAdministrator>();
            AdministratorsPg = new List<ServerAdministratorPg>();
            TextSearchServer = new TextSearchServer();
            IsSnapshotEnabled = false;
            CheckChangeCreator = true;
            IsScalabeMode = false;
            ADAttributesMapping = new ADAttributesMapping();
            UrlHandlerServiceParameters = new UrlHandlerServiceParameters();
            IgnoreAdminActionsLogging = new HashSet<AdminEventKind>();
            IgnoreUserActionsLogging = new HashSet<EventKind>();
            AreParallelChangesDisabled = false;
            AuthenticationMode = AuthenticationMode.None | AuthenticationMode.All;
            InputLimits = new InputLimitsParameters();
        }

        /// <summary>
        /// The setter parses the enum member name without regard to case. Enum.Parse throws on null
        /// or an unknown name, so a bad value in the file makes loading fail.
        /// </summary>
        [XmlElement("AuthenticationMode")]
        public string AuthenticationModeString
        {
            get { return AuthenticationMode.ToString(); }
            set
            {
                AuthenticationMode = (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), value, true);
            }
        }

        /// <summary>
        /// Creates and stores an empty LdapServer when none was loaded, so callers never receive
        /// null and their edits land in this configuration.
        /// </summary>
        public LdapServer GetLdapServer()
        {
            return LdapServer ?? (LdapServer = new LdapServer());
        }

        public LdapServerPg GetLdapServerPg()
        {
            return LdapServerPg ?? (LdapServerPg = new LdapServerPg());
        }


        public ADAttributesMappingPg GetADAttributesMappingPg()
        {
            return ADAttributesMappingPg ?? (ADAttributesMappingPg = new ADAttributesMappingPg());
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the member name to decide whether to write that
        /// member. Here Version is left out in scalable mode.
        /// </summary>
        public bool ShouldSerializeVersion()
        {
            return !IsScalabeMode;
        }

        public bool ShouldSerializeServerParamaters()
        {
            return !IsScalabeMode;
        }
    }
}
