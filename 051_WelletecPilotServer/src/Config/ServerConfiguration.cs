using System.IO;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Configuration of a single (not clustered) server, kept in one XML settings file. Loading
    /// applies the file's input limits; Save (also reached through DatabasesConfiguration.Save)
    /// writes the current configuration back to the same file. The administrators journal is kept
    /// beside the settings file, named after it with the extension "adminjournal.db".
    /// </summary>
    public class ServerConfiguration
    {
        private const string ADMIN_JOURNAL_EXTENSION = "adminjournal.db";

        private readonly ConfigurationSerializer _serializer;

        public ServerConfiguration(string configFileName)
        {
            _serializer = new ConfigurationSerializer(configFileName);
            var configuration = _serializer.Deserialize();
            ApplyInputLimits(configuration);
            foreach (var db in configuration.Databases)
                db.DatabaseConnectionData = GetConnectionData(db);
            DatabasesConfiguration = new DatabasesConfiguration(Save, configuration, Path.ChangeExtension(configFileName, ADMIN_JOURNAL_EXTENSION));
        }

        public DatabasesConfiguration DatabasesConfiguration { get; }

        /// <summary>
        /// The connection data the server opens an entry with: a SQLite file when the entry names
        /// one, otherwise its PostgreSQL connection string, with the search indexes under
        /// IndexPath/Id (".attrindex" and ".msgindex") as DatabaseConfigurationData lays them out.
        /// An entry with neither gets none and is not served.
        /// </summary>
        private static IDatabaseConnectionData GetConnectionData(DatabaseParameters db)
        {
            if (!string.IsNullOrEmpty(db.Filename))
                return new SqliteConnectionData(db.Filename, db.Name);
            if (db.PgConnectionString == null)
                return null;
            var rootIndexPath = db.IndexPath != null ? Path.Combine(db.IndexPath, db.Id.ToString()) : null;
            return new PgConnectionData
            {
                PgConnectionString = db.PgConnectionString,
                RootIndexPath = rootIndexPath,
                IndexPath = rootIndexPath != null ? Path.Combine(rootIndexPath, ".attrindex") : null,
                MessageIndexPath = rootIndexPath != null ? Path.Combine(rootIndexPath, ".msgindex") : null,
                DatabaseName = db.Name,
                MaxDatabaseRequestSize = db.MaxRequestSizeBytes != 0 ? db.MaxRequestSizeBytes : null
            };
        }

        public void Save()
        {
            _serializer.Serialize(DatabasesConfiguration.Configuration);
        }

        /// <summary>
        /// Makes the limits of the configuration the ones the server checks input against; a
        /// configuration without limits gives the compiled defaults. Invalid limits throw and leave
        /// the current ones in force.
        /// </summary>
        public static void ApplyInputLimits(Core.Configuration configuration)
        {
            ServerInputLimits.Apply(configuration?.InputLimits);
        }
    }
}
