/*
 * Hands out collision readers that match the schema version of one SQLite database. The version is
 * read once, in the constructor, through DatabaseCreator. Each Get call then returns a new V0 or
 * V1 object bound to the same connection. For any other version it returns null, so callers must
 * check for null. The caller owns and disposes each returned object.
 */
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionDetectorFactory : ICollisionDetectorFactory
    {
        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Read once at construction, so a schema change made later on this connection is not seen
        /// by objects created afterwards.
        /// </summary>
        private readonly long _version;

        public CollisionDetectorFactory(SQLiteConnection connection)
        {
            _connection = connection;
            var databaseCreator = new DatabaseCreator();
            _version = databaseCreator.GetDatabaseVersion(connection);
        }

        public ICollisionResultSelector GetNewResultSelector()
        {
            switch (_version)
            {
                case 0:
                    return new CollisionResultSelectorV0(_connection);
                case 1:
                    return new CollisionResultSelectorV1(_connection);
            }
            return null;
        }
        
        public ICollisionSelector GetNewCollisionSelector()
        {
            switch (_version)
            {
                case 0:
                    return new CollisionSelectorV0(_connection);
                case 1:
                    return new CollisionSelectorV1(_connection);
            }
            return null;
        }
    }
   
}
