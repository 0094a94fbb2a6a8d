/*
 * Writes one history item to history_items as an upsert. The item's scalar fields go into reusable
 * parameters, its Object payload is protobuf-serialized into a byte array, and the same command is
 * executed on every call. Calls on one instance share these parameter objects, so they must not
 * overlap.
 */
using Welletec.Pilot.Common;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class HistoryItemUpdater : DisposableCommandBase
    {
        /// <summary>
        /// When a row with the same id already exists, every column is replaced by the new values.
        /// due_to_person reads the parameter directly, which holds the same value as
        /// excluded.due_to_person.
        /// </summary>
        private const string COMMAND =
            @"INSERT INTO history_items (id, object_id, reason, creator_id, created, object, due_to_person) VALUES (@id, @objectId, @reason, @creatorId, @created, @object, @dueToPerson) " +
            "ON CONFLICT (id) DO UPDATE SET object_id = excluded.object_id, reason = excluded.reason, creator_id = excluded.creator_id, " +
            "created = excluded.created, object = excluded.object, due_to_person = @dueToPerson";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramReason;
        private readonly NpgsqlParameter _paramCreatorId;
        private readonly NpgsqlParameter _paramCreated;
        private readonly NpgsqlParameter _paramObject;
        private readonly NpgsqlParameter _paramDueToPerson;

        public HistoryItemUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter {DbType = DbType.Guid, ParameterName = "@id"};
            _paramObjectId = new NpgsqlParameter {DbType = DbType.Guid, ParameterName = "@objectId"};
            _paramReason = new NpgsqlParameter {DbType = DbType.String, ParameterName = "@reason"};
            _paramCreatorId = new NpgsqlParameter {DbType = DbType.Int32, ParameterName = "@creatorId"};
            _paramCreated = new NpgsqlParameter {DbType = DbType.DateTime, ParameterName = "@created"};
            _paramObject = new NpgsqlParameter {DbType = DbType.Binary, ParameterName = "@object"};          
            _paramDueToPerson = new NpgsqlParameter {DbType = DbType.Int32, ParameterName = "@dueToPerson"};

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramReason);
            _command.Parameters.Add(_paramCreatorId);
            _command.Parameters.Add(_paramCreated);
            _command.Parameters.Add(_paramObject);
            _command.Parameters.Add(_paramDueToPerson);
        }

        public async Task UpdateAsync(DHistoryItem historyItem)
        {
            _paramId.Value = historyItem.Id;
            _paramObjectId.Value = historyItem.ObjectId;
            // A null reason is passed as DBNull so that the column receives SQL NULL.
            _paramReason.Value = historyItem.Reason ?? (object) DBNull.Value;
            _paramCreatorId.Value = historyItem.CreatorId;
            // SpecifyKind only relabels the value as UTC and does not shift it, so a local time of
            // 10:00 is stored as 10:00 UTC.
            _paramCreated.Value = DateTime.SpecifyKind(historyItem.Created, DateTimeKind.Utc);
            _paramDueToPerson.Value = historyItem.ChangeAvailableDueToPerson;
            using (var stream = new MemoryStream())
            {
                // ToArray copies the whole buffer whatever the stream position is, so the
                // serialized bytes can be read without rewinding.
                ProtoSerializer.Serialize(stream, historyItem.Object);
                _paramObject.Value = stream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }
    }
}
