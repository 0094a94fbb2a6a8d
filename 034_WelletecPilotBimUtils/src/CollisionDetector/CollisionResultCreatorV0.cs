/*
 * Turns one row of the collisions table, in the version 0 layout, into a Collision. Every column
 * is read by name except the date, which is read at ordinal 1 and depends on that column's
 * position.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Serialization;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionResultCreatorV0
    {
        public static Collision CreateCollision(SQLiteDataReader reader)
        {
            var collision = new Collision
            {
                Id = (Guid) reader["id"],
                DateUtc = reader.IsDBNull(1) ? DateTime.MinValue : new DateTime(reader.GetInt64(1)),
                StateId = (Guid) reader["state_id"],
                FirstId = (Guid) reader["first_id"],
                SecondId = (Guid) reader["second_id"],
                FirstType = reader["first_type"].ToString(),
                SecondType = reader["second_type"].ToString(),
                Description = reader["description"].ToString(),
            };
            // In this layout the data blob holds a single ModelMesh, so it is wrapped in a
            // one-element array to match the array that V1 rows produce.
            var modelMesh = BimProtoSerializer.Deserialize<ModelMesh>((byte[])reader["data"]);
            collision.Meshes = new[] {modelMesh};
            return collision;
        }
    }
}
