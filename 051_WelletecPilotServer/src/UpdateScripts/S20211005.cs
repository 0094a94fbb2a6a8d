/*
 * Splits each access-change journal entry into one row per access record. UserActionWriterOld
 * wraps one reusable INSERT into user_actions. S20211005 counts the existing rows, records their
 * highest id and reads exactly that many rows. It copies other rows unchanged through the writer
 * and expands access-change rows through ProcessAccessRecords. Because the new rows go into the
 * same table, the old rows are removed at the end by a DELETE bounded by the recorded highest id.
 */
using ProtoBuf;
using System;
using Welletec.Pilot.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.IO;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Writes DUserAction values into user_actions through one command whose ten typed parameters
    /// are created once in the constructor. Dispose releases only the command, and the connection
    /// stays with the caller.
    /// </summary>
    public class UserActionWriterOld : IDisposable
    {
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramPerson;
        private readonly SQLiteParameter _paramIp;
        private readonly SQLiteParameter _paramServerDateTime;
        private readonly SQLiteParameter _paramChangesetId;
        private readonly SQLiteParameter _paramEventKind;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramObjectType;
        private readonly SQLiteParameter _paramObjectTitle;
        private readonly SQLiteParameter _paramAdditionalInfo;
        private readonly SQLiteParameter _paramErrorString;

        public UserActionWriterOld(SQLiteConnection connection)
        {
            // The id column is not listed, so its value for each inserted row is left to the
            // database.
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"INSERT INTO [user_actions] ([person_id], [ip], [server_date_time], [changeset_id], [event_kind], [object_id], [object_type], [object_title], [additional_info], [error_string]) VALUES(
                              @person_id, @ip, @server_date_time, @changeset_id, @event_kind, @object_id, @object_type, @object_title, @additional_info, @error_string)"
            };

            _paramPerson = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@person_id" };
            _paramIp = new SQLiteParameter { DbType = DbType.String, ParameterName = "@ip" };
            _paramServerDateTime = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@server_date_time" };
            _paramChangesetId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@changeset_id" };
            _paramEventKind = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@event_kind" };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@object_id" };
            _paramObjectType = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@object_type" };
            _paramObjectTitle = new SQLiteParameter { DbType = DbType.String, ParameterName = "@object_title" };
            _paramAdditionalInfo = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@additional_info" };
            _paramErrorString = new SQLiteParameter { DbType = DbType.String, ParameterName = "@error_string" };
        }

        /// <summary>
        /// Copies each field of the action into its matching parameter, binds the parameters to the
        /// command and runs the INSERT synchronously. AdditionalInfo is passed as given, including
        /// null when the source row had no blob.
        /// </summary>
        public void InsertUserAction(DUserAction userAction)
        {
            _paramPerson.Value = userAction.PersonId;
            _paramIp.Value = userAction.Ip;
            _paramServerDateTime.Value = userAction.ServerDateTime;
            _paramChangesetId.Value = userAction.ChangesetId;
            _paramEventKind.Value = userAction.EventKind;
            _paramObjectId.Value = userAction.ObjectId;
            _paramObjectType.Value = userAction.ObjectTypeId;
            _paramObjectTitle.Value = userAction.ObjectTitle;
            _paramAdditionalInfo.Value = userAction.AdditionalInfo;
            _paramErrorString.Value = userAction.ErrorString;

            _command.Parameters.Add(_paramPerson);
            _command.Parameters.Add(_paramIp);
            _command.Parameters.Add(_paramServerDateTime);
            _command.Parameters.Add(_paramChangesetId);
            _command.Parameters.Add(_paramEventKind);
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramObjectType);
            _command.Parameters.Add(_paramObjectTitle);
            _command.Parameters.Add(_paramAdditionalInfo);
            _command.Parameters.Add(_paramErrorString);

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class S20211005 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20211005;

        private const string SELECT_SCRIPT = @"SELECT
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

        /// <summary>
        /// Old payload layout in which one blob held both lists; field numbers 1 and 2 have to
        /// match the stored data.
        /// </summary>
        [ProtoContract]
        private class ObsoleteDAccessChangingActionAdditional
        {
            [ProtoMember(1)]
            public List<AccessRecord> AddedAccess { get; set; }

            [ProtoMember(2)]
            public List<AccessRecord> RemovedAccess { get; set; }
        }

        /// <summary>
        /// Reads from and inserts into the same table while the reader is open, so the loop is
        /// bounded by the starting row count instead of ReadAsync returning false.
        /// </summary>
        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            //Total users actions count
            ulong usersActionsCount;
            using (var countCommand = new SQLiteCommand(journalConnection) { CommandText = "SELECT COUNT(*) FROM [user_actions]" })
            {
                usersActionsCount = Convert.ToUInt64(await countCommand.ExecuteScalarAsync());
            }

            // The highest original id bounds the delete below, since ids may have gaps.
            ulong lastOldUserActionId;
            // IFNULL turns the NULL that MAX returns on an empty table into 0, and 0 skips the
            // final delete.
            using (var maxIdCommand = new SQLiteCommand(journalConnection) { CommandText = "SELECT IFNULL(MAX([id]), 0) FROM [user_actions]" })
            {
                lastOldUserActionId = Convert.ToUInt64(await maxIdCommand.ExecuteScalarAsync());
            }
            using (var selectCommand = new SQLiteCommand(journalConnection) { CommandText = SELECT_SCRIPT })
            using (var reader = await selectCommand.ExecuteReaderAsync())
            using (var writer = new UserActionWriterOld(journalConnection))
            {
                // Example: with 3 old rows the loop runs 3 times, so rows the writer has just
                // appended are not read back and expanded again.
                while (usersActionsCount != 0)
                {
                    await reader.ReadAsync();

                    // Rebuilds every column except id, which the new row gets afresh. Text columns
                    // go through ToString, so a NULL ip, title or error string becomes an empty
                    // string.
                    var oldUserAction = new DUserAction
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

                    // An access-change row is replaced by one row per record: added records keep
                    // AccessChangingObject and removed ones become AccessRemovedObject. Example: 2
                    // added and 1 removed record give 3 new rows that share the old person, time
                    // and changeset.
                    if (oldUserAction.EventKind == EventKind.AccessChangingObject)
                    {
                        ObsoleteDAccessChangingActionAdditional oldUserActionAdditionalInfo;
                        using (var stream = new MemoryStream(oldUserAction.AdditionalInfo))
                        {
                            oldUserActionAdditionalInfo = ProtoSerializer.Deserialize<ObsoleteDAccessChangingActionAdditional>(stream);
                        }

                        ProcessAccessRecords(oldUserActionAdditionalInfo.AddedAccess, EventKind.AccessChangingObject, oldUserAction, writer);
                        ProcessAccessRecords(oldUserActionAdditionalInfo.RemovedAccess, EventKind.AccessRemovedObject, oldUserAction, writer);
                    }
                    else
                    {
                        // Rows of other kinds are copied unchanged as a new row.
                        writer.InsertUserAction(oldUserAction);
                    }

                    usersActionsCount--;
                }
            }

            // Skipped when the table was empty. Otherwise the delete removes every original row,
            // since all of them have ids up to the recorded maximum, and keeps the rows written by
            // the loop, which lie above it.
            if (lastOldUserActionId != 0)
            {
                //Clear all old actions because we insert new
                //Deleting already moved values
                using (var deleteCommand = new SQLiteCommand(journalConnection) { CommandText = "DELETE FROM [user_actions] WHERE [id] <= @id" })
                {
                    var paramId = new SQLiteParameter { DbType = DbType.UInt64, ParameterName = "@id", Value = lastOldUserActionId };
                    deleteCommand.Parameters.Add(paramId);

                    await deleteCommand.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Writes one journal row per access record with the given kind, carrying over the person,
        /// ip, time, changeset, object and error of the old row. A null or empty list writes
        /// nothing.
        /// </summary>
        private void ProcessAccessRecords(IReadOnlyCollection<AccessRecord> accessRecords, EventKind eventKind, DUserAction oldUserAction, UserActionWriterOld writer)
        {
            if(accessRecords == null || !accessRecords.Any())
                return;

            foreach (var accessRecord in accessRecords)
            {
                // Inheritable records whose source is another object are dropped. Example: for an
                // action on object A with records [non-inheritable, inheritable from A,
                // inheritable from B], only the first two produce rows.
                if(accessRecord.Access.IsInheritable && !accessRecord.InheritanceSource.Equals(oldUserAction.ObjectId))
                    continue;//Skipping invalid values

                // The new payload holds only the org unit, access level and inheritable flag of
                // this one record.
                var accessInfo = new DAccessChangingActionAdditional
                {
                    OrgUnitId = accessRecord.OrgUnitId,
                    AccessLevel = accessRecord.Access.AccessLevel,
                    IsInheritable = accessRecord.Access.IsInheritable
                };

                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, accessInfo);
                    stream.Position = 0;
                    bytes = stream.ToArray();
                }

                var userAction = new DUserAction
                {
                    PersonId = oldUserAction.PersonId,
                    Ip = oldUserAction.Ip,
                    ServerDateTime = oldUserAction.ServerDateTime,
                    ChangesetId = oldUserAction.ChangesetId,
                    EventKind = eventKind,
                    ObjectId = oldUserAction.ObjectId,
                    ObjectTypeId = oldUserAction.ObjectTypeId,
                    ObjectTitle = oldUserAction.ObjectTitle,
                    AdditionalInfo = bytes,
                    ErrorString = oldUserAction.ErrorString
                };

                writer.InsertUserAction(userAction);
            }

        }
    }
}
