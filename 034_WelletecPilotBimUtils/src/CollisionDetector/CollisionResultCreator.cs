/*
 * Supplies the SQLite commands and row readers for collision journal databases of schema versions
 * 0 to 3. Callers choose the query and the row mapping by the database's version. Each public
 * method switches on that version, and versions above the known ones fall back to the newest
 * shape. Rows from versions 0 and 1 carry no model part ids. Version 2 resolves model parts by
 * joining the model part relation table, and version 3 adds a volume column.
 */
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Serialization;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionResultCreator
    {
        /// <summary>
        /// Versions 0 and 1 keep the counter text in the description column; version 2 and later
        /// have a dedicated counter column.
        /// </summary>
        public static string GetCounterFieldName(long version)
        {
            switch (version)
            {

                case 0:
                case 1:
                    return DatabaseFields.Collisions.Description;
                case 2:
                case 3:
                    return DatabaseFields.Collisions.Counter;
                default:
                    return DatabaseFields.Collisions.Counter;

            }
        }

        /// <summary>
        /// Selects all collisions for the version. From version 2 on, each row is joined twice with
        /// modelPartRelation to turn the stored relation ids into part ids, and the inner joins
        /// drop rows whose relation id has no match.
        /// </summary>
        public static SQLiteCommand SelectCollissionsCommand(SQLiteConnection connection, long version)
        {
            switch (version)
            {
                case 0:
                case 1:
                    return SelectCollisionsCommandV0(connection);
                case 2:
                    return SelectCollisionsCommandV2(connection);
                default:
                    return SelectCollisionsCommandV3(connection);
            }

        }

        /// <summary>
        /// SELECT * keeps the table's own column order, and ReadCollision_V0 and ReadCollision_V1
        /// rely on that order when they read the date at ordinal 1.
        /// </summary>
        private static SQLiteCommand SelectCollisionsCommandV0(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText = $"SELECT * FROM [{DatabaseValues.CollissionsTableName}]"

            };
        }

        /// <summary>
        /// Column order matters: the readers check ordinal 1 for the date and ordinal 10 for the
        /// transformation. Any new column must therefore be appended, not inserted before these.
        /// </summary>
        private static SQLiteCommand SelectCollisionsCommandV2(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText = $"SELECT cs.id, cs.date as date, cs.state_id, cs.first_id, cs.second_id, " +
                              $"first_relations.part_id as first_modelpart_id, second_relations.part_id as second_modelpart_id," +
                               $" cs.first_type, cs.second_type, cs.mesh_data, cs.transformation, cs.counter, " +
                              $" first_relations.id as first_modelpart_ref_id, second_relations.id as second_modelpart_ref_id " +
                              $"FROM collisions cs " +
                              $"INNER JOIN modelPartRelation first_relations  ON first_relations.id = cs.first_modelpart_id " +
                              $"INNER JOIN modelPartRelation second_relations  ON second_relations.id = cs.second_modelpart_id"

            };
        }

        /// <summary>
        /// Same as the version 2 query plus cs.volume at ordinal 12, which ReadCollision_V3 checks
        /// for null.
        /// </summary>
        private static SQLiteCommand SelectCollisionsCommandV3(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText = $"SELECT cs.id, cs.date as date, cs.state_id, cs.first_id, cs.second_id, " +
                              $"first_relations.part_id as first_modelpart_id, second_relations.part_id as second_modelpart_id," +
                              $" cs.first_type, cs.second_type, cs.mesh_data, cs.transformation, cs.counter, cs.volume, " +
                              $" first_relations.id as first_modelpart_ref_id, second_relations.id as second_modelpart_ref_id " +
                              $"FROM collisions cs " +
                              $"INNER JOIN modelPartRelation first_relations  ON first_relations.id = cs.first_modelpart_id " +
                              $"INNER JOIN modelPartRelation second_relations  ON second_relations.id = cs.second_modelpart_id"

            };
        }

        public static SQLiteCommand SelectExactCollisionCommand(SQLiteConnection connection, long version)
        {
            switch (version)
            {
                case 0:
                case 1:
                    return SelectExactCollisionCommandV0(connection);
                case 2:
                    return SelectExactCollisionCommandV2(connection);
                default:
                    return SelectExactCollisionCommandV2(connection);

            }
        }

        private static SQLiteCommand SelectExactCollisionCommandV0(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText = $"SELECT * FROM [{DatabaseValues.CollissionsTableName}] where first_id=@firstId" +
                              $" AND second_id=@secondId "
            };
        }

        private static SQLiteCommand SelectExactCollisionCommandV2(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText = $"SELECT * FROM [{DatabaseValues.CollissionsTableName}] where first_id=@firstId" +
                              $" AND second_id=@secondId AND first_modelpart_id=@firstModelPartId AND second_modelpart_id=@secondModelPartId"
            };
        }

        /// <summary>
        /// Returns null for versions 0 and 1, since their merge copies no model part relation
        /// table, so callers must handle a null command.
        /// </summary>
        public static SQLiteCommand SelectModelPartsCommand(SQLiteConnection connection, long version)
        {
            switch (version)
            {
                case 0:
                case 1:
                    return null;
                case 2:
                    return SelectModelPartsV2(connection);
                default:
                    return SelectModelPartsV2(connection);
            }
        }

        private static SQLiteCommand SelectModelPartsV2(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText = $"SELECT part_id FROM [{DatabaseValues.ModelPartRelationTableName}]"
            };
        }

        /// <summary>
        /// Maps the reader's current row to a Collision using the mapping for the version. The
        /// reader must therefore come from the select command built for the same version.
        /// </summary>
        public static Collision ReadCollision(SQLiteDataReader reader, long version)
        {
            switch (version)
            {
                case 0:
                    return ReadCollision_V0(reader);
                case 1:
                    return ReadCollision_V1(reader);
                case 2:
                    return ReadCollision_V2(reader);
                case 3:
                    return ReadCollision_V3(reader);


            }

            // Reached only for versions outside 0 to 3, which are read with the version 3 mapping.
            return ReadCollision_V3(reader);


        }

        /// <summary>
        /// Version 0 rows have no model part ids or placement. Element ids get Guid.Empty as model
        /// part, Volume is -1 as the no-value marker, and the transformation is the empty
        /// placement. The blob holds a single serialized mesh, and the date column stores DateTime
        /// ticks, with null becoming DateTime.MinValue.
        /// </summary>
        private static Collision ReadCollision_V0(SQLiteDataReader reader)
        {
            // The unboxing cast expects the column to hold a Guid; any other stored type throws
            // InvalidCastException.
            var firstElementId = new IfcNodeId((Guid) reader[DatabaseFields.Collisions.FirstElementId], Guid.Empty);
            var secondElementId = new IfcNodeId((Guid)reader[DatabaseFields.Collisions.SecondElementId], Guid.Empty);
            var collision = new Collision
            {
                Id = (Guid)reader[DatabaseFields.Collisions.Id],
                DateUtc = reader.IsDBNull(1) ? DateTime.MinValue : new DateTime(reader.GetInt64(1)),
                StateId = (Guid) reader[DatabaseFields.Collisions.StateId],
                FirstElementId = firstElementId,
                SecondElementId = secondElementId,
                FirstType = reader[DatabaseFields.Collisions.FirstType].ToString(),
                SecondType = reader[DatabaseFields.Collisions.SecondType].ToString(),
                Counter = reader[DatabaseFields.Collisions.Description].ToString(),
                Volume = -1,
                Transformation = ModelPartPlacement.EmptyModelPartPlacement().MeshPlacement,
                Mesh = BimProtoSerializer.Deserialize<ModelMesh>((byte[])reader[DatabaseFields.Collisions.DataBlob])
            };

            return collision;
        }

        /// <summary>
        /// Like version 0, except the blob holds a mesh array; only its first element is kept, and
        /// Mesh is null when the array is empty. Any exception while reading the row is written to
        /// the console and null is returned instead, so callers may receive null collisions.
        /// </summary>
        private static Collision ReadCollision_V1(SQLiteDataReader reader)
        {
            try
            {

                var firstElementId = new IfcNodeId((Guid) reader[DatabaseFields.Collisions.FirstElementId], Guid.Empty);
                var secondElementId = new IfcNodeId((Guid) reader[DatabaseFields.Collisions.SecondElementId], Guid.Empty);
                var collision = new Collision
                {
                    Id = (Guid) reader[DatabaseFields.Collisions.Id],
                    DateUtc = reader.IsDBNull(1) ? DateTime.MinValue : new DateTime(reader.GetInt64(1)),
                    StateId = (Guid) reader[DatabaseFields.Collisions.StateId],
                    FirstElementId = firstElementId,
                    SecondElementId = secondElementId,
                    FirstType = reader[DatabaseFields.Collisions.FirstType].ToString(),
                    SecondType = reader[DatabaseFields.Collisions.SecondType].ToString(),
                    Mesh = BimProtoSerializer.Deserialize<ModelMesh[]>((byte[])reader[DatabaseFields.Collisions.DataBlob])
                        .FirstOrDefault(),
                    Counter = reader[DatabaseFields.Collisions.Description].ToString(),
                    Volume = -1,
                    Transformation = ModelPartPlacement.EmptyModelPartPlacement().MeshPlacement

                };

                return collision;
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Version 2 rows come from the joined select, so element ids carry real model part ids and
        /// the relation ids are kept as model part references. Transformation is checked at ordinal
        /// 10 and falls back to the empty placement when null. Volume stays -1 because this query
        /// has no volume column.
        /// </summary>
        private static Collision ReadCollision_V2(SQLiteDataReader reader)
        {
            var firstElementId = new IfcNodeId((Guid)reader[DatabaseFields.Collisions.FirstElementId], (Guid)reader[DatabaseFields.Collisions.FirstModelpartId]);
            var secondElementId = new IfcNodeId((Guid)reader[DatabaseFields.Collisions.SecondElementId], (Guid)reader[DatabaseFields.Collisions.SecondModelpartId]);

            var collision = new Collision
            {
                Id = (Guid)reader[DatabaseFields.Collisions.Id],
                DateUtc = reader.IsDBNull(1) ? DateTime.MinValue : new DateTime(reader.GetInt64(1)),
                StateId = (Guid)reader[DatabaseFields.Collisions.StateId],
                FirstElementId = firstElementId,
                SecondElementId = secondElementId,
                FirstType = reader[DatabaseFields.Collisions.FirstType].ToString(),
                SecondType = reader[DatabaseFields.Collisions.SecondType].ToString(),
                Counter = reader[DatabaseFields.Collisions.Counter].ToString(),
                Volume = -1,
                FirstModelPartReference = (Int32)reader[DatabaseFields.Collisions.FirstModelpartRefId],
                SecondModelPartReference = (Int32)reader[DatabaseFields.Collisions.SecondModelpartRefId],
                Transformation = reader.IsDBNull(10)
                    ? ModelPartPlacement.EmptyModelPartPlacement().MeshPlacement
                    : CollisionMeshSerializer.DeserializeTransform((byte[])reader[DatabaseFields.Collisions.Transformation]),
                Mesh = BimProtoSerializer.Deserialize<ModelMesh>((byte[])reader["mesh_data"])
            };

            return collision;
        }

        /// <summary>
        /// Same as version 2 except Volume, which is read from ordinal 12 as a double. A NULL
        /// volume becomes -1, while a stored 0.25 stays 0.25.
        /// </summary>
        private static Collision ReadCollision_V3(SQLiteDataReader reader)
        {
            var firstElementId = new IfcNodeId((Guid)reader[DatabaseFields.Collisions.FirstElementId], (Guid)reader[DatabaseFields.Collisions.FirstModelpartId]);
            var secondElementId = new IfcNodeId((Guid)reader[DatabaseFields.Collisions.SecondElementId], (Guid)reader[DatabaseFields.Collisions.SecondModelpartId]);

            var collision = new Collision
            {
                Id = (Guid)reader[DatabaseFields.Collisions.Id],
                DateUtc = reader.IsDBNull(1) ? DateTime.MinValue : new DateTime(reader.GetInt64(1)),
                StateId = (Guid)reader[DatabaseFields.Collisions.StateId],
                FirstElementId = firstElementId,
                SecondElementId = secondElementId,
                FirstType = reader[DatabaseFields.Collisions.FirstType].ToString(),
                SecondType = reader[DatabaseFields.Collisions.SecondType].ToString(),
                Counter = reader[DatabaseFields.Collisions.Counter].ToString(),
                Volume = reader.IsDBNull(12) ? -1 : (double)reader[DatabaseFields.Collisions.Volume],
                FirstModelPartReference = (Int32)reader[DatabaseFields.Collisions.FirstModelpartRefId],
                SecondModelPartReference = (Int32)reader[DatabaseFields.Collisions.SecondModelpartRefId],
                Transformation = reader.IsDBNull(10)
                    ? ModelPartPlacement.EmptyModelPartPlacement().MeshPlacement
                    : CollisionMeshSerializer.DeserializeTransform((byte[])reader[DatabaseFields.Collisions.Transformation]),
                Mesh = BimProtoSerializer.Deserialize<ModelMesh>((byte[])reader["mesh_data"])
            };

            return collision;
        }
    }
}
