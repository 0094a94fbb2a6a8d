/*
 * Rebuilds the journal's user_actions table in place. Every existing row is read and appended
 * again through UserActionWriterOld, then all rows up to the highest old id are deleted, leaving
 * only the rewritten copies. Most rows are copied unchanged except for the id, which SQLite
 * assigns afresh. AccessChanging rows are decoded from the old payload, which holds lists of added
 * and removed records, and ProcessAccessRecords writes one new row per kept record, each carrying
 * a single-record DAccessChangingActionAdditional. The row count and the maximum id are both read
 * before any insert, because both must describe only the old rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20211005 : DatabaseUpdateScript
    {
        private const string SELECT_SCRIPT =
            @"SELECT
    [id],
	[person_id],
	[ip],
	[server_date_time],
	[changeset_id],
	[event_kind],
    [object_id],
    [object_type],
	[object_title],
	[additional_info],
	[error_string] 
FROM [user_actions]";

        public override int PragmaToVersion
        {
            get
            {
                return 20211005;
            }
        }

        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            var countCommand = new SQLiteCommand(journalConnection)
            {
                CommandText = "SELECT COUNT(*) FROM [user_actions]"
            };

            ulong usersActionsCount;
            using (countCommand)
            {
                usersActionsCount = Convert.ToUInt64(await countCommand.ExecuteScalarAsync());
            }

            // The highest old id bounds the delete below, since old ids may have gaps.
            ulong lastOldUserActionId;
            using (var maxIdCommand = new SQLiteCommand(journalConnection) { CommandText = "SELECT IFNULL(MAX([id]), 0) FROM [user_actions]" })
            {
                lastOldUserActionId = Convert.ToUInt64(await maxIdCommand.ExecuteScalarAsync());
            }

            countCommand = new SQLiteCommand(journalConnection) { CommandText = SELECT_SCRIPT };
            using (countCommand)
            using (var reader = await countCommand.ExecuteReaderAsync())
            using (var writer = new UserActionWriterOld(journalConnection))
            {
                // Counting down from the total taken before any insert stops the loop after as
                // many rows as the table held at the start, whatever else the open reader may
                // yield from rows appended since.
                while (usersActionsCount > 0)
                {
                    await reader.ReadAsync();

                    // NULL text columns become empty strings here, since DBNull.ToString() returns
                    // an empty string. A NULL additional_info becomes a null array through as. The
                    // DateTime and Guid casts need non-NULL values.
                    var user_action = new DUserAction()
                    {
                        PersonId = Convert.ToInt32(reader["person_id"]),
                        Ip = reader["ip"].ToString(),
                        ServerDateTime = (DateTime)reader["server_date_time"],
                        ChangesetId = (Guid)reader["changeset_id"],
                        EventKind = (EventKind)Convert.ToInt32(reader["event_kind"]),
                        ObjectId = (Guid)reader["object_id"],
                        ObjectTypeId = Convert.ToInt32(reader["object_type"]),
                        ObjectTitle = reader["object_title"].ToString(),
                        AdditionalInfo = reader["additional_info"] as byte[],
                        ErrorString = reader["error_string"].ToString()
                    };

                    // Example: added records A (not inheritable) and B (inheritable, source
                    // another object), plus removed record C (inheritable, source this object),
                    // give two new rows, for A and C; B is dropped.
                    if (user_action.EventKind == EventKind.AccessChanging)
                    {
                        ObsoleteDAccessChangingActionAdditional accessChanges;
                        using (MemoryStream stream = new MemoryStream(user_action.AdditionalInfo))
                        {
                            accessChanges = ProtoSerializer.Deserialize<ObsoleteDAccessChangingActionAdditional>(stream);
                        }

                        ProcessAccessRecords(accessChanges.AddedAccess, EventKind.AccessChanging, user_action, writer);
                        // Added and removed records both become AccessChanging (the old AccessUnset has no
                        // own member now), so one old row can yield many new rows or none.
                        ProcessAccessRecords(accessChanges.RemovedAccess, EventKind.AccessChanging /* old EventKind.AccessUnset */, user_action, writer);
                    }
                    else
                    {
                        writer.InsertUserAction(user_action);
                    }

                    usersActionsCount--;
                }
            }

            // A maximum of 0 comes from IFNULL on an empty table, so nothing was rewritten and
            // there is nothing to delete.
            if (lastOldUserActionId != 0)
            {
                // SQLite gives each inserted row an id above the largest one present, so this
                // removes the old rows and keeps every rewritten one.
                countCommand = new SQLiteCommand(journalConnection)
                {
                    CommandText = "DELETE FROM [user_actions] WHERE [id] <= @id"
                };
                using (countCommand)
                {
                    var paramId = new SQLiteParameter { DbType = DbType.UInt64, ParameterName = "@id", Value = lastOldUserActionId };
                    countCommand.Parameters.Add(paramId);
                    await countCommand.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Turns one old AccessChanging action into zero or more new rows, one per kept record. A
        /// null list (no such field in the old bytes) or an empty list writes nothing.
        /// Non-inheritable records are always kept; inheritable ones are kept only when their
        /// InheritanceSource equals the action's own object.
        /// </summary>
        private void ProcessAccessRecords(IReadOnlyCollection<AccessRecord> accessRecords, EventKind eventKind, DUserAction oldUserAction, UserActionWriterOld writer)
        {
            if (accessRecords?.Any() != true)
            {
                return;
            }

            foreach (var accessRecord in accessRecords)
            {
                if (accessRecord.Access.IsInheritable)
                {
                    if (!accessRecord.InheritanceSource.Equals(oldUserAction.ObjectId))
                    {
                        continue;
                    }
                }

                var additionalInfo = new DAccessChangingActionAdditional()
                {
                    OrgUnitId = accessRecord.OrgUnitId,
                    AccessLevel = accessRecord.Access.AccessLevel,
                    IsInheritable = accessRecord.Access.IsInheritable
                };

                byte[] additionalInfoBytes;
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, additionalInfo);
                    stream.Position = 0;
                    additionalInfoBytes = stream.ToArray();
                }

                // Every field except EventKind and AdditionalInfo is copied from the old row, so
                // rows split from one action share person, time, changeset and object.
                var newUserAction = new DUserAction()
                {
                    PersonId = oldUserAction.PersonId,
                    Ip = oldUserAction.Ip,
                    ServerDateTime = oldUserAction.ServerDateTime,
                    ChangesetId = oldUserAction.ChangesetId,
                    EventKind = eventKind,
                    ObjectId = oldUserAction.ObjectId,
                    ObjectTypeId = oldUserAction.ObjectTypeId,
                    ObjectTitle = oldUserAction.ObjectTitle,
                    AdditionalInfo = additionalInfoBytes,
                    ErrorString = oldUserAction.ErrorString
                };

                writer.InsertUserAction(newUserAction);
            }
        }

        /// <summary>
        /// Layout of the old AccessChanging payload; tags 1 and 2 must match those of the stored
        /// bytes for the lists to be read.
        /// </summary>
        [ProtoContract]
        private class ObsoleteDAccessChangingActionAdditional
        {
            [ProtoMember(1)]
            public List<AccessRecord> AddedAccess { get; set; }

            [ProtoMember(2)]
            public List<AccessRecord> RemovedAccess { get; set; }
        }
    }
}
