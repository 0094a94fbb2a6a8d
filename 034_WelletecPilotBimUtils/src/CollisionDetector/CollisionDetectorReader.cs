/*
 * Opens the collision results database for reading and passes most queries to a
 * CollisionResultSelector built for the version stored in the file. The constructor opens the
 * connection first, then reads the version, then prepares a command for the latest collision date
 * and the selector. All of these share the one connection, so Dispose releases the commands before
 * closing it. The version read here decides which columns and parameters the selector uses.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database.BimReaders;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    /// <summary>
    /// Класс для работы с БД
    /// </summary>
    public class CollisionDetectorReader : ICollisionDetectorResultReader
    {
        private readonly SQLiteConnection _connection;
        private readonly ICollisionResultSelector _resultSelector;

        private readonly BimDatabaseAdapterCommand _versionSelectorCommand;
        /// <summary>
        /// The constructor overwrites this initial value with the version stored in the database.
        /// </summary>
        private readonly long _version = 3;

        /// <summary>
        /// Класс для вычитывания данных из БД
        /// </summary>
        /// <param name="filename"></param>
        public CollisionDetectorReader(string filename)
        {
            var dbCreator = new Database.DatabaseCreator();
            _connection = dbCreator.CreateCollisionDetectorResultsDatabase(filename);
            // The version must be read before the selector is built, because the selector shapes
            // its queries by it.
            _version = Database.DatabaseCreatorBase.GetDatabaseVersion(_connection);
            
            _versionSelectorCommand = new BimDatabaseAdapterCommand(_connection,
                setup => { setup.WithCommandText("SELECT MAX(date) as revision FROM collisions"); });
            _resultSelector = new CollisionResultSelector(_connection, _version);
        }

        public ICollisionResults GetResults()
        {
            return _resultSelector.Select();
        }

        public ICollisionResults GetResults(JournalRequest request)
        {
            return _resultSelector.Select(request);
        }

        public bool IsActualDBVersion()
        {
            // Version 3 is the value CollisionDetectorWriter stamps on every database it opens.
            return _version == 3;
        }

        public List<Guid> GetAffectedModelParts()
        {
            return _resultSelector.GetAffectedModelParts();
        }

        public IEnumerable<CollisionId> GetCollisionsIds()
        {
            return _resultSelector.SelectIds();
        }

        public IEnumerable<Collision> GetCollision(CollisionId id)
        {
            return _resultSelector.Select(id);
        }

        public DateTime GetCollisionJournalActualRevision()
        {
            using (var cmd = _versionSelectorCommand.AcquireCommand())
            using (var reader = cmd.Command.ExecuteReader())
            {
                // MAX over an empty table still returns one row holding NULL, so the IsDBNull
                // check below covers a table with no collisions, and both cases give
                // DateTime.MinValue.
                if (!reader.Read())
                {
                    return DateTime.MinValue;
                }
                // The date column holds tick counts (the updater writes DateUtc.Ticks), so new
                // DateTime(ticks) rebuilds the value, with Kind left Unspecified.
                return reader.IsDBNull(0) ? DateTime.MinValue : new DateTime(reader.GetInt64(0));
            }
        }

        public void Dispose()
        {
            _versionSelectorCommand.Dispose();
            _resultSelector.Dispose();

            // The connection is closed last because the commands disposed above were created on
            // it.
            _connection.Dispose();
        }
    }
}
