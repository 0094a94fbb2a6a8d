/*
 * Turns one row of the collisions table, in the version 1 layout, into a Collision. The data blob
 * holds a serialized ModelMesh array, which is used directly as Meshes.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Serialization;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionResultCreatorV1
    {
        public static Collision CreateCollision(SQLiteDataReader reader)
        {
            return new Collision
            {
                Id = (Guid) reader["id"],
                DateUtc = reader.IsDBNull(1) ? DateTime.MinValue : new DateTime(reader.GetInt64(1)),
                StateId = (Guid) reader["state_id"],
                FirstId = (Guid) reader["first_id"],
                SecondId = (Guid) reader["second_id"],
                FirstType = reader["first_type"].ToString(),
                SecondType = reader["second_type"].ToString(),
                Meshes = BimProtoSerializer.Deserialize<ModelMesh[]>((byte[])reader["data"]),
                Description = reader["description"].ToString(),
            };
        }
    }
}
