/*
 * Defines the per-database entries of the server configuration and the URL handler list, all
 * shaped for XmlSerializer. DatabaseParameters holds a database's identity, state, file archives
 * and paths. It may also hold a PgConnectionString, whose password lives in memory as a
 * SecureString and is written through the EncryptedPassword string attribute.
 */
using System;
using System.Xml.Serialization;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class PgConnectionString 
    {
        [XmlAttribute]
        public string ConnectionString;

        [XmlIgnore]
        public System.Security.SecureString Password;
        /// <summary>
        /// The getter converts Password to a plain string for the XML attribute through
        /// SecureStringEx. The setter rebuilds Password from the attribute text.
        /// </summary>
        [XmlAttribute]
        public string EncryptedPassword
        {
            get => SecureStringEx.ConvertToUnsecureString(Password);
            set => Password = SecureStringEx.ConvertToSecureString(value);
        }


    }

    public class UrlHandlerServiceParameters
    {
        public System.Collections.Generic.List<UrlHandler> UrlHandlers;

        /// <summary>
        /// Creates the list up front so handlers can be added without a null check.
        /// </summary>
        public UrlHandlerServiceParameters()
        {
            UrlHandlers = new System.Collections.Generic.List<UrlHandler>();
        }
    }

    public class UrlHandler : IUrlHandler
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Uri { get; set; }
    }


    public class DatabaseParameters
    {
        /// <summary>
        /// Id stays Guid.Empty until assigned. SessionId, MaxRequestSizeBytes and
        /// WriteLockTimeoutSeconds keep their type defaults: an empty Guid and 0.
        /// </summary>
        public DatabaseParameters()
        {
            Name = string.Empty;
            Filename = string.Empty;
            FileArchiveFolders = new FileArchivesList();
            State = DatabaseState.Stopped;
            Version = 0;
            Id = Guid.Empty;
            WarmUp = true;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Filename { get; set; }

        public FileArchivesList FileArchiveFolders { get; set; }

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

        public PgConnectionString PgConnectionString { get; set; }

        public string IndexPath { get; set; }
        public string SnapshotPath { get; set; }

        [XmlAttribute]
        public bool IsLaunched { get; set; }

        /// <summary>
        /// Holds connection data only in memory; it is never stored in the XML.
        /// </summary>
        [XmlIgnore]
        public IDatabaseConnectionData DatabaseConnectionData { get; set; }

        [XmlAttribute]
        public long MaxRequestSizeBytes { get; set; }

        [XmlAttribute]
        public int WriteLockTimeoutSeconds { get; set; }
    }
}
