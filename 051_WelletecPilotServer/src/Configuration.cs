/*
 * Defines the server settings object graph and its defaults: ports, database list, administrators,
 * text search and LDAP settings, and several feature flags. The classes are shaped for
 * XmlSerializer: public fields and properties become elements, [XmlAttribute] members become
 * attributes, and [XmlIgnore] members are not stored. Passwords are held in memory as SecureString
 * and persisted only through SafePassword properties, which encrypt with DPAPI in machine scope,
 * so the stored bytes can be decrypted only on the same machine.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server
{
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// [Serializable] and [OptionalField] affect only the runtime serialization formatters.
        /// XmlSerializer ignores them, so with XML a field missing from the file keeps the value
        /// set by the constructor.
        /// </summary>
        [OptionalField(VersionAdded = 1)]
        public int Version;
        public ServerParamaters ServerParamaters;
        public string DatabasesDefaultFolder;
        public List<DatabaseParameters> Databases;
        public List<ServerAdministrator> Administrators;
        [OptionalField(VersionAdded = 2)]
        public TextSearchServer TextSearchServer;
        [OptionalField(VersionAdded = 3)]
        public LdapServer LdapServer;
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
        public string PipeName;

        public Configuration()
        {
            // New instances get version 4; a loaded file overwrites this with its stored value
            // when that element is present.
            Version = 4;
            ServerParamaters = new ServerParamaters();
            DatabasesDefaultFolder = SpecialDirectoryProvider.ServerDatabasesDirectory;
            Databases = new List<DatabaseParameters>();
            Administrators = new List<ServerAdministrator>();
            TextSearchServer = new TextSearchServer();
            LdapServer = new LdapServer();
            // CheckChangeCreator defaults to true, while the other flags stay false unless the
            // file sets them.
            IsSnapshotEnabled = false;
            CheckChangeCreator = true;
        }
    }

    public class DatabaseParameters
    {
        /// <summary>
        /// The defaults describe an unnamed database in the Started state with no archive folders,
        /// version 0 and an empty Id. SessionId is left at Guid.Empty by default initialization.
        /// </summary>
        public DatabaseParameters()
        {
            Name = string.Empty;
            Filename = string.Empty;
            FileArchiveFolders = new List<FileArchiveParameters>();
            State = DatabaseState.Started;
            Version = 0;
            Id = Guid.Empty;
            WarmUp = true;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Filename { get; set; }

        public List<FileArchiveParameters> FileArchiveFolders { get; set; }

        [XmlAttribute]
        public DatabaseState State { get; set; }

        [XmlAttribute]
        public long Version { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public Guid SessionId { get; set; }

        [XmlAttribute]
        public bool WarmUp { get; set; }

        /// <summary>
        /// Not persisted, so after loading it stays null until other code assigns it.
        /// </summary>
        [XmlIgnore]
        public IDatabasePathConfig DatabasePathConfig { get; set; }
    }

    public class ServerParamaters
    {
        public ServerParamaters()
        {
            // These ports are used when the file gives no value for them.
            HttPort = 5545;
            HttpsPort = 5548;
        }

        [XmlAttribute]
        public int HttPort { get; set; }

        [XmlAttribute]
        public int HttpsPort { get; set; }
    }

    public class TextSearchServer
    {
        public TextSearchServer()
        {
            // Default text search endpoint on the local machine, replaced by any value read from
            // the file.
            Url = @"http://localhost:20007/";
        }

        [XmlAttribute]
        public string Url { get; set; }
    }

    public class LdapServer
    {
        /// <summary>
        /// Адрес сервера LDAP, например: ldap://127.0.0.1
        /// </summary>
        [XmlAttribute]
        public string Url { get; set; }

        /// <summary>
        /// Id пользователя с правом доступа к LDAP, например: cn=user,dc=example,dc=com
        /// </summary>
        [XmlAttribute]
        public string UserId { get; set; }

        /// <summary>
        /// Пароль пользователя с правом доступа к LDAP
        /// </summary>
        [XmlIgnore]
        public SecureString Password { get; set; }

        /// <summary>
        /// XmlSerializer writes the byte array as a base64 attribute. Reading this property
        /// encrypts the current Password each time, and writing it decrypts the bytes into a new
        /// Password, so only the encrypted form reaches the file.
        /// </summary>
        [XmlAttribute]
        public byte[] SafePassword
        {
            get { return ProtectedDataEx.Protect(Password, DataProtectionScope.LocalMachine); }
            set { Password = ProtectedDataEx.Unprotect(value, DataProtectionScope.LocalMachine); }
        }
        [XmlAttribute]
        public bool EnableSsl { get; set; }

        [XmlAttribute]
        public string SslThumbprint { get; set; }

        /// <summary>
        /// Использовать ли виртуальное постраничное хранение данных (VLV), 
        /// по умолчанию - отключено
        /// </summary>
        [XmlAttribute]
        public bool UseVlv { get; set; }

        /// <summary>
        /// The clone's Password is not assigned from this instance; it comes from decrypting the
        /// freshly encrypted SafePassword.
        /// </summary>
        public LdapServer Clone()
        {
            return new LdapServer
            {
                Url = Url,
                UserId = UserId,
                EnableSsl = EnableSsl,
                SafePassword = SafePassword,
                SslThumbprint = SslThumbprint,
                UseVlv = UseVlv
            };
        }
    }

    public class ServerAdministrator : IAuthUser
    {
        /// <summary>
        /// Every string member except Email and Phone starts empty, and Password starts as an empty
        /// SecureString; Email and Phone start as null.
        /// </summary>
        public ServerAdministrator()
        {
            Id = Guid.Empty;
            Login = string.Empty;
            Password = new SecureString();
            Sid = string.Empty;
            UidDn = string.Empty;
            DisplayName = string.Empty;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Login { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Это не пароль пользователя самого по себе.
        /// В случае если используется Ldap, то это пароль пользователя в ldap.
        /// Иначе это пароль пользователя в Базе данных.
        /// </summary>
        [XmlIgnore]
        public SecureString Password { get; set; }

        /// <summary>
        /// Uses the same DPAPI machine-scope round trip as LdapServer.SafePassword, so the file
        /// holds only the encrypted bytes.
        /// </summary>
        [XmlAttribute]
        public byte[] SafePassword
        {
            get
            {
                return ProtectedDataEx.Protect(Password, DataProtectionScope.LocalMachine);
            }
            set
            {
                Password = ProtectedDataEx.Unprotect(value, DataProtectionScope.LocalMachine);
            }
        }

        [XmlAttribute]
        public string Sid { get; set; }

        [XmlAttribute]
        public string UidDn { get; set; }

        [XmlAttribute]
        public string Email { get; set; }

        [XmlAttribute]
        public string Phone { get; set; }
    }
}
