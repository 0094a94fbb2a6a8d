/*
 * Rewrites every stored message and history item so that their date-time values carry an explicit
 * kind. Each pass pages through a table ordered by id using the Enumerate extension, runs
 * DateTimeAnalyzer.SpecifyDateTimeKind on the loaded data, and writes it back. Messages are
 * written on the same connection through one reused UPDATE command. History items go to a
 * caller-supplied action, and a constraint violation there is logged and skipped rather than
 * ending the pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20220210Core
    {
        /// <summary>
        /// The selector and the updater share one connection and are both disposed when the loop
        /// ends or throws. Only the data column is written back, keyed by the id that the selector
        /// read.
        /// </summary>
        public static async Task UpdateMessagesAsync(SQLiteConnection messagesConnection, Func<SQLiteDataReader, DMessage> messageReaderFunc)
        {
            using (var messagesSelector = new MessageAllSelectorLimit(messagesConnection, messageReaderFunc))
            using (var messagesUpdater = new MessageDataUpdater(messagesConnection))
            {
                foreach (var dMessage in messagesSelector.Enumerate(CancellationToken.None))
                {
                    DateTimeAnalyzer.SpecifyDateTimeKind(dMessage);
                    await messagesUpdater.UpdateAsync(dMessage);
                }
            }
        }

        /// <summary>
        /// Only SQLite error 19 is tolerated per item. Any other SQLiteException, or any other
        /// exception type, ends the pass and reaches the caller.
        /// </summary>
        public static async Task UpdateHistoryItemsAsync(SQLiteConnection connection, Func<DHistoryItem, Task> updateAction, Action<string> logUpdateErrorAction)
        {
            using (var historySelector = new HistoryItemsAllSelectorLimit(connection))
            {
                foreach (var historyItem in historySelector.Enumerate(CancellationToken.None))
                {
                    // Only the deserialized object inside the history item is adjusted; the item's
                    // own Created value is left untouched.
                    DateTimeAnalyzer.SpecifyDateTimeKind(historyItem.Object);
                    try
                    {
                        await updateAction.Invoke(historyItem);
                    }
                    catch (SQLiteException e)
                    {
                        if (e.ErrorCode == 19) //SQLITE_CONSTRAINT - A constraint violation occurred
                            logUpdateErrorAction.Invoke($"Failed to update historyItem {historyItem.Id}. {e.Message}");
                        else
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one UPDATE command whose two parameter objects are reassigned on every call, so
        /// one instance writes many rows. Calls must not overlap, because each call overwrites the
        /// shared parameter values before it executes.
        /// </summary>
        public class MessageDataUpdater : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramId;
            private readonly SQLiteParameter _paramData;

            public MessageDataUpdater(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection) { CommandText = "UPDATE [messages] SET [data]=@data WHERE [id]=@id" };
                _paramId = new SQLiteParameter() { DbType = DbType.Guid, ParameterName = "@id" };
                _paramData = new SQLiteParameter() { DbType = DbType.Binary, ParameterName = "@data" };
                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramData);
            }


            /// <summary>
            /// Writes obj.Data into the row whose id is obj.Id. An id with no matching row updates
            /// zero rows and raises no error.
            /// </summary>
            public async Task UpdateAsync(DMessage obj)
            {
                _paramId.Value = obj.Id;
                _paramData.Value = obj.Data;
                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Pages through messages with LIMIT/OFFSET. Ordering by id keeps the pages stable, and the
        /// update pass changes only the data column, so consecutive offsets neither skip nor repeat
        /// rows.
        /// </summary>
        public class MessageAllSelectorLimit : IDisposable, IDataSelectorLimit<DMessage>
        {
            private readonly Func<SQLiteDataReader, DMessage> _messageReaderFunc;
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramLimit;
            private readonly SQLiteParameter _paramOffset;

            public MessageAllSelectorLimit(SQLiteConnection connection, Func<SQLiteDataReader, DMessage> messageReaderFunc)
            {
                _messageReaderFunc = messageReaderFunc;

                // The parameters are positional: the first one added binds LIMIT and the second
                // binds OFFSET, so the Add order below must match the query.
                _command = new SQLiteCommand(connection) { CommandText = "SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type FROM [messages] ORDER BY id LIMIT ? OFFSET ?" };
                _paramLimit = new SQLiteParameter() { DbType = DbType.Int32 };
                _paramOffset = new SQLiteParameter() { DbType = DbType.Int64 };
                _command.Parameters.Add(_paramLimit);
                _command.Parameters.Add(_paramOffset);
            }

            /// <summary>
            /// Reads the whole page into a list before returning, so the reader is closed before
            /// the caller runs updates on the same connection. Cancellation is checked once per
            /// row.
            /// </summary>
            public IEnumerable<DMessage> Select(int limit, int offset, CancellationToken ct)
            {
                _paramLimit.Value = limit;
                _paramOffset.Value = offset;
                List<DMessage> res = new List<DMessage>();
                using (var reader = _command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ct.ThrowIfCancellationRequested();
                        var message = _messageReaderFunc(reader);
                        // The id is set from the row after the reader function runs, so it
                        // overrides whatever that function assigned.
                        message.Id = (Guid)reader["id"];
                        res.Add(message);
                    }
                    return res;
                }
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Uses the same positional LIMIT/OFFSET paging over history_items ordered by id, and turns
        /// each row into a DHistoryItem with its stored object decoded.
        /// </summary>
        public class HistoryItemsAllSelectorLimit : IDisposable, IDataSelectorLimit<DHistoryItem>
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramLimit;
            private readonly SQLiteParameter _paramOffset;

            public HistoryItemsAllSelectorLimit(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection) { CommandText = "SELECT [id], [object_id], [reason], [creator_id], [created], [object] FROM [history_items] ORDER BY id LIMIT ? OFFSET ?" };
                _paramLimit = new SQLiteParameter() { DbType = DbType.Int32 };
                _paramOffset = new SQLiteParameter() { DbType = DbType.Int64 };
                _command.Parameters.Add(_paramLimit);
                _command.Parameters.Add(_paramOffset);
            }

            public IEnumerable<DHistoryItem> Select(int limit, int offset, CancellationToken ct)
            {
                _paramLimit.Value = limit;
                _paramOffset.Value = offset;
                List<DHistoryItem> result = new List<DHistoryItem>();
                using (var reader = _command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ct.ThrowIfCancellationRequested();
                        // A NULL reason becomes null through the as cast. Creator_id goes through
                        // Convert.ToInt32, so any integer width converts, while id, object_id and
                        // created are cast directly.
                        var historyItem = new DHistoryItem
                        {
                            Id = (Guid)reader["id"],
                            ObjectId = (Guid)reader["object_id"],
                            Reason = reader["reason"] as string,
                            CreatorId = Convert.ToInt32(reader["creator_id"]),
                            Created = (DateTime)reader["created"]
                        };

                        // The object column holds ProtoSerializer bytes for a DObject, which are
                        // decoded through a memory stream.
                        using (MemoryStream stream = new MemoryStream((byte[])reader["object"]))
                        {
                            historyItem.Object = ProtoSerializer.Deserialize<DObject>(stream);
                        }
                        result.Add(historyItem);
                    }
                    return result;
                }
            }

            public void Dispose()
            {
                _command?.Dispose();
            }
        }
    }
}
