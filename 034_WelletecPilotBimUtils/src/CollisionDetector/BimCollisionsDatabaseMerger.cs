/*
 * Keeps a collision journal cache database at schema version 3 and merges other journal databases
 * into it. The constructor deletes an existing cache whose stored version is below 3, sets up the
 * database through DatabaseCreator and stamps it as version 3. Sources at version 3 are then
 * copied by direct SQL, and all others are copied row by row.
 */
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.Common.Utils;
using System.Data.SQLite;
using System.IO;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class BimCollisionsDatabaseMerger : IBimCollisionsDatabaseMerger
    {
        private readonly string _cache;
        private readonly SQLiteConnection _connection;
        private readonly DatabaseMerger _merger;

        public BimCollisionsDatabaseMerger(string cache)
        {
            _cache = cache;

            if (File.Exists(cache) && GetVersion(cache)<3)
            {
                FileHelper.DeleteFile(cache);
            }

            var connector = new DatabaseCreator();

            _connection = connector.CreateCollisionDetectorResultsDatabase(cache);
            var version = 3;
            connector.SetDatabaseVersion(_connection, version);

            _merger = new DatabaseMerger(_connection, version);
        }

        /// <summary>
        /// Returns the source's schema version, or 3 when the source path is empty or the cache
        /// file is absent.
        /// </summary>
        public long Merge(string source)
        {
            if (string.IsNullOrEmpty(source) || !File.Exists(_cache))
                return 3;
            return _merger.Merge(_cache, source);
        }

        public long GetVersion(string databaseFilename)
        {
            return DatabaseMerger.GetVersion(databaseFilename);
        }

        public void Dispose()
        {
            _merger?.Dispose();
            _connection?.Dispose();
        }
    }
}
