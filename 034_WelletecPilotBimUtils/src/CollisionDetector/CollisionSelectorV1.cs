/*
 * Looks up collisions by pair of ids in version 1 databases, changing only how rows are decoded.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionSelectorV1 : CollisionSelectorV0
    {
        public CollisionSelectorV1(SQLiteConnection connection)
            : base(connection)
        {
        }

        protected override Collision CreateCollision(SQLiteDataReader reader)
        {
            return CollisionResultCreatorV1.CreateCollision(reader);
        }
    }
}
