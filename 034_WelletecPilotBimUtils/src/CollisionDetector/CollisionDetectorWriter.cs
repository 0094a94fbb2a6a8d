/*
 * Opens or creates the collision results database, stamps it as version 3, and forwards writes to
 * a CollisionResultUpdater that shares the connection. Callers can group InsertOrUpdate calls
 * inside BeginTransaction. BuildRelations writes the model-part map gathered by the inserts, so it
 * belongs after them.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    /// <summary>
    /// Класс для записи данных в БД
    /// </summary>
    public class CollisionDetectorWriter : ICollisionDetectorResultWriter
    {
        private readonly SQLiteConnection _connection;
        private readonly CollisionResultUpdater _resultUpdater;

        /// <summary>
        /// Класс записи данных в БД
        /// </summary>
        /// <param name="filename"></param>
        public CollisionDetectorWriter(string filename)
        {
            var dbCreator = new Database.DatabaseCreator();
            _connection = dbCreator.CreateCollisionDetectorResultsDatabase(filename);
            // The version is set on every open, so CollisionDetectorReader.IsActualDBVersion
            // returns true for any file this writer has opened.
            dbCreator.SetDatabaseVersion(_connection, 3);
            _resultUpdater = new CollisionResultUpdater(_connection);
        }

        public void InsertOrUpdate(Collision collision)
        {
            _resultUpdater.InsertOrUpdate(collision);
        }

        public void BuildRelations()
        {
            _resultUpdater.BuildRelations();
        }

        public IDbTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }

        public void Dispose()
        {
            _resultUpdater.Dispose();
            // The updater's commands are disposed before the connection they run on.
            _connection.Dispose();
        }
    }
}
