/*
 * Reads journal collisions from version 1 databases, reusing all the base query logic and changing
 * only how each row is decoded.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionResultSelectorV1 : CollisionResultSelectorV0
    {
        public CollisionResultSelectorV1(SQLiteConnection connection) 
            : base(connection)
        {
        }

        public override Collision CreateCollision(SQLiteDataReader reader)
        {
            return CollisionResultCreatorV1.CreateCollision(reader);
        }
    }
}
