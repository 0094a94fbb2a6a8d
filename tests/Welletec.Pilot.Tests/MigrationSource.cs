/*
 * Builds a throwaway SQLite server database for migration tests. CreateAsync makes the folder and
 * lets DatabaseConnector create the database file and update it to the requested version. For the
 * default version only, it then fills the file with one type, one person and one object through
 * the server's storage pool. After clearing the connection pools it writes a settings.xml that
 * lists the database as launched under a fresh id. The properties keep what was made so tests can
 * compare it with what they read back; Type, Person and Object stay null for any other version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// A small SQLite database as the server makes it (DatabaseConnector runs SqliteDatabaseUpdater
    /// up to the version PostgresMigration reads), with a type, a person and an object written
    /// through the server's own storage pool, and the settings file that names it. With an older
    /// version the database is left as the update scripts made it, without content.
    /// </summary>
    public sealed class MigrationSource
    {
        /// <summary>
        /// Default target version for CreateAsync; only a database built to exactly this version
        /// gets content.
        /// </summary>
        public const int Version = 20261026;

        public string Folder { get; private set; }
        public string SettingsFile { get; private set; }
        public string DatabaseFile { get; private set; }
        public Guid DatabaseId { get; private set; }
        public DObject Object { get; private set; }
        public DPerson Person { get; private set; }
        public MType Type { get; private set; }

        public static async Task<MigrationSource> CreateAsync(string folder, string databaseName, int version = Version)
        {
            Directory.CreateDirectory(folder);
            // DatabaseId is new on every call and is the Id written into the settings file; the
            // file is named after databaseName with the .dbp extension.
            var source = new MigrationSource { Folder = folder, DatabaseFile = Path.Combine(folder, databaseName + ".dbp"), DatabaseId = Guid.NewGuid() };
            var connectionData = new SqliteConnectionData(source.DatabaseFile, databaseName);
            // A server database has at least one file archive; S20221101 takes the first one's id.
            var fileArchives = new List<IFileArchiveParameter> { new FileArchiveParameters { Folder = Path.Combine(folder, "archive"), Id = Guid.NewGuid(), IsWritable = true } };
            // The connection is opened only for the file it creates and updates, and is disposed
            // at once.
            using (new DatabaseConnector().Connect(connectionData, fileArchives, version))
            {
            }

            // Any other version skips content, so Type, Person and Object remain null.
            if (version == Version)
                await source.WriteContentAsync(connectionData);
            // Clears every pooled SQLite connection left by the connector and the storage pool, so
            // none keeps the database file open after CreateAsync returns.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            source.SettingsFile = Path.Combine(folder, "settings.xml");
            // The entry's Filename and Id match DatabaseFile and DatabaseId, so a reader of this
            // settings file finds the database just made.
            File.WriteAllText(source.SettingsFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configuration>\n  <Databases>\n" +
                $"    <DatabaseParameters Name=\"{databaseName}\" Filename=\"{source.DatabaseFile}\" State=\"Launched\" Id=\"{source.DatabaseId}\" />\n" +
                "  </Databases>\n</Configuration>\n");
            return source;
        }

        private async Task WriteContentAsync(SqliteConnectionData connectionData)
        {
            // Named so the writer lambdas below read and fill the same instance.
            var source = this;

            using (var pool = new ServerStorageFactory().GetStoragePool(connectionData))
            {
                var metadata = await pool.Reader.LoadMetadataAsync();
                source.Type = new MType { Id = 1001, Name = "drawing", Title = "Drawing", Sort = 1, HasFiles = true };
                metadata.Types.Add(source.Type);
                // Raised by one before writing, so the stored metadata carries a version above the
                // one loaded.
                metadata.Version++;
                await pool.UseWriterAsync(async (writer, journal) => await writer.UpdateMetadataAsync(metadata));

                // The new id is one above the largest stored one, so it cannot clash: with a
                // largest id of 3 the person gets 4.
                source.Person = new DPerson { Id = await pool.Reader.GetMaxPersonIdAsync() + 1, Login = "jsmith", DisplayName = "John Smith", Email = "jsmith@example.org" };
                await pool.UseWriterAsync(async (writer, journal) => await writer.UpdatePersonAsync(source.Person, string.Empty));

                source.Object = new DObject
                {
                    Id = Guid.NewGuid(),
                    TypeId = source.Type.Id,
                    ParentId = DObject.RootId,
                    CreatorId = source.Person.Id,
                    Created = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc)
                };
                source.Object.Attributes["name"] = "Drawing A-1";
                source.Object.Attributes["sheets"] = 12;
                await pool.UseWriterAsync(async (writer, journal) =>
                {
                    // The same items list goes to UpdateObjectsAsync and to UpdateChangesetAsync,
                    // whose changeset names only this object's id.
                    var items = new List<(DChange, long)> { (new DChange(null, source.Object), 0) };
                    await writer.UpdateObjectsAsync(items);
                    return await writer.UpdateChangesetAsync(new DChangeset(Guid.NewGuid(), new[] { source.Object.Id }), items);
                });
            }
        }
    }
}
