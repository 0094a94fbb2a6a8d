/*
 * Writes collisions into the collisions table with one prepared REPLACE command, where positional
 * parameters are reused for every row. Each collision stores its two model parts as small
 * integers, not Guids. The Guid-to-integer map and its counter live in this instance, and
 * BuildRelations writes that map to modelPartRelation. BuildRelations therefore has to run after
 * the inserts for those integers to resolve. A new instance starts its map empty and numbers parts
 * from 0 again, unless collisions carry explicit references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Serialization;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionResultUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteCommand _partsCommand;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramDateUtc;
        private readonly SQLiteParameter _paramStateId;
        private readonly SQLiteParameter _paramFirstId;
        private readonly SQLiteParameter _paramSecondId;
        private readonly SQLiteParameter _paramFirstModelPartId;
        private readonly SQLiteParameter _paramSecondModelPartId;
        private readonly SQLiteParameter _paramFirstType;
        private readonly SQLiteParameter _paramSecondType;
        private readonly SQLiteParameter _paramMeshData;
        private readonly SQLiteParameter _paramTransform;
        private readonly SQLiteParameter _paramIndex;
        private readonly SQLiteParameter _paramCollisionVolume;

        private readonly SQLiteParameter _paramPartId;
        private readonly SQLiteParameter _paramModelPartId;


        /// <summary>
        /// The next integer to hand out to a model part that arrives without a reference.
        /// </summary>
        private int _modelPartCtx;
        /// <summary>
        /// Maps each model-part Guid to its integer id. An explicit reference for a Guid replaces
        /// whatever id it had before.
        /// </summary>
        private Dictionary<Guid, int> _modelPartMap = new Dictionary<Guid, int>();
        
        
        public CollisionResultUpdater(SQLiteConnection connection)
        {
            // REPLACE deletes any existing row that conflicts on a uniqueness constraint and
            // inserts the new one, so writing the same collision again overwrites it.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [collisions] (id, date, state_id, first_id, second_id, first_modelpart_id, second_modelpart_id, first_type, second_type, mesh_data, transformation, counter, volume)" +
                              " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _paramDateUtc = new SQLiteParameter { DbType = DbType.Int64 };
            _paramStateId = new SQLiteParameter { DbType = DbType.Guid };
            _paramFirstId = new SQLiteParameter { DbType = DbType.Guid };
            _paramSecondId = new SQLiteParameter { DbType = DbType.Guid };
            // Model parts are stored as the integers from GetOrUpdatePartId, hence Int32 rather
            // than Guid.
            _paramFirstModelPartId = new SQLiteParameter { DbType = DbType.Int32 };
            _paramSecondModelPartId = new SQLiteParameter { DbType = DbType.Int32 };

            _paramFirstType = new SQLiteParameter { DbType = DbType.String };
            _paramSecondType = new SQLiteParameter { DbType = DbType.String };
            _paramMeshData = new SQLiteParameter { DbType = DbType.Binary };
            _paramTransform = new SQLiteParameter { DbType = DbType.Binary };
            _paramIndex = new SQLiteParameter { DbType = DbType.String };
            _paramCollisionVolume = new SQLiteParameter { DbType = DbType.Double };

            _paramPartId = new SQLiteParameter() { DbType = DbType.Int32 };
            _paramModelPartId = new SQLiteParameter() { DbType = DbType.Guid };

            // The placeholders are positional, so this Add order must match the column list in the
            // command text.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramDateUtc);
            _command.Parameters.Add(_paramStateId);
            _command.Parameters.Add(_paramFirstId);
            _command.Parameters.Add(_paramSecondId);
            _command.Parameters.Add(_paramFirstModelPartId);
            _command.Parameters.Add(_paramSecondModelPartId);
            _command.Parameters.Add(_paramFirstType);
            _command.Parameters.Add(_paramSecondType);
            _command.Parameters.Add(_paramMeshData);
            _command.Parameters.Add(_paramTransform);
            _command.Parameters.Add(_paramIndex);
            _command.Parameters.Add(_paramCollisionVolume);



            _partsCommand = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [modelPartRelation] (id, part_id)" +
                              " VALUES (?, ?)"
            };

            // Positional order: the integer id first, then the model-part Guid for part_id.
            _partsCommand.Parameters.Add(_paramPartId);
            _partsCommand.Parameters.Add(_paramModelPartId);
        }

        public int InsertOrUpdate(Collision collision)
        {
            _paramId.Value = collision.Id;
            // Stored as ticks; the reader turns MAX(date) back into a DateTime with new
            // DateTime(ticks).
            _paramDateUtc.Value = collision.DateUtc.Ticks;
            _paramStateId.Value = collision.StateId;
            _paramFirstId.Value = collision.ClusterId.FirstId.NodeId;
            _paramFirstModelPartId.Value = GetOrUpdatePartId(collision.ClusterId.FirstId.ModelPartId, collision.FirstModelPartReference);
            _paramSecondId.Value = collision.ClusterId.SecondId.NodeId;
            _paramSecondModelPartId.Value = GetOrUpdatePartId(collision.ClusterId.SecondId.ModelPartId, collision.SecondModelPartReference);
            _paramFirstType.Value = collision.FirstType;
            _paramSecondType.Value = collision.SecondType;
            // The mesh is serialized once, and its byte length becomes the method's return value.
            var buffer = BimProtoSerializer.Serialize(collision.Mesh);
            _paramMeshData.Value = buffer;
            // A null transform stays null; otherwise it becomes a 128-byte blob.
            _paramTransform.Value = CollisionMeshSerializer.SerializerTransform(collision.Transformation);
            _paramIndex.Value = collision.Counter;
            _paramCollisionVolume.Value = collision.Volume;
            _command.ExecuteNonQuery();
            return buffer.Length;
        }

        private int GetOrUpdatePartId(Guid modelPartId, int reference)
        {
            // Example: the counter is 0, reference 5 arrives for part A, so A maps to 5 and the
            // counter moves to 6. Part B then arrives with -1 and gets 6, and the counter moves to
            // 7. Part B arriving again returns 6.
            if (reference == -1)
            {
                // В таком случае строим мапу сами
                if (!_modelPartMap.TryGetValue(modelPartId, out var id))
                {
                    _modelPartMap[modelPartId] = _modelPartCtx;
                    id = _modelPartCtx;
                    _modelPartCtx += 1;
                }

                return id;
            }
            else
            {
                _modelPartMap[modelPartId] = reference;
                // The counter is raised past the reference, so the next number handed out
                // cannot equal an existing reference.
                _modelPartCtx = Math.Max(_modelPartCtx, reference + 1);
                return reference;
            }



        }

        public void BuildRelations()
        {
            // Each call writes the whole map again. REPLACE overwrites rows that conflict on a
            // unique key instead of failing.
            foreach (var relation in _modelPartMap)
            {
                _paramPartId.Value = relation.Value;
                _paramModelPartId.Value = relation.Key;
                _partsCommand.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _partsCommand.Dispose();
        }
    }
}
