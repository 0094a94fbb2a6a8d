/*
 * Migrates the main database to version 20220210 by reading the records of several tables, passing
 * each through SpecifyDateTimeKind and writing the result back. UpdateMainAsync awaits each table
 * pass before starting the next, so the passes never overlap on the connection. Selectors read
 * through a connection pool built from the main connection, while updaters write on that
 * connection directly. The messages database is handled by a shared core routine. Two nested
 * helpers hold reusable commands: one writes history rows with a protobuf payload, the other pages
 * through changeset data in id order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Messages;
using log4net;
using MessageSelector = Welletec.Pilot.Server.Messages.MessageSelector;

namespace Welletec.Pilot.Server.UpdateScripts
{
    partial class S20220210 : DatabaseUpdateScript
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20220210));

        public override int PragmaToVersion => 20220210;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // The pool wraps the same connection the updaters write on, so reads and writes in
            // every pass go to one database.
            IConnectionPool connectionPool = connection.AsConnectionPool();
            // The calls run one after another; a failure in one pass throws out of this method and
            // skips the passes after it.
            await UpdateObjectsTableAsync(connection, connectionPool);
            await UpdateHistoryItemsTableAsync(connection);
            await UpdateNotificationsTableAsync(connection, connectionPool);
            await UpdateInheritableAccessTableAsync(connection, connectionPool);
            await UpdateCountersTableAsync(connection, connectionPool);
            await UpdateChangeSetDataTableAsync(connection, connectionPool);
        }

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // Only the messages connection is used here; the message lookup is passed as a
            // delegate so the core routine can load messages through the server's selector.
            await Welletec.Pilot.Core.UpdateScripts.S20220210Core.UpdateMessagesAsync(messagesConnection, MessageSelector.GetMessage);
        }

        private async Task UpdateInheritableAccessTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (InheritableAccessAllSelector accessSelector = new InheritableAccessAllSelector(connectionPool))
            using (InheritableAccessUpdater accessUpdater = new InheritableAccessUpdater(connection))
            {
                // Each entry pairs a key with its list of access records; the whole list for one
                // key is rebuilt and written back in a single update.
                foreach (var tuple in await accessSelector.SelectAsync())
                {
                    List<AccessRecord> accessRecords = new List<AccessRecord>();
                    foreach (var record in tuple.Value)
                    {
                        // The record returned by SpecifyDateTimeKind is what gets stored, not the
                        // original record.
                        var updatedRecord = record.SpecifyDateTimeKind();
                        accessRecords.Add(updatedRecord);
                    }
                    await accessUpdater.UpdateAsync(tuple.Key, accessRecords);
                }
            }
        }

        private async Task UpdateNotificationsTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (NotificationAllSelector notificationSelector = new NotificationAllSelector(connectionPool))
            using (NotificationUpdater notificationUpdater = new NotificationUpdater(connection))
            {
                foreach (var tuple in await notificationSelector.SelectAsync())
                {
                    tuple.Item2.SpecifyDateTimeKind();
                    await notificationUpdater.UpdateAsync(tuple.Item1, tuple.Item2);
                }
            }
        }

        private async Task UpdateObjectsTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectSelector = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // Objects come from an enumeration driven by the all-guids selector rather than
                // one query, and no cancellation is possible here.
                foreach (var dObject in objectSelector.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    dObject.SpecifyDateTimeKind();
                    await objectUpdater.UpdateAsync(dObject);
                }
            }
        }

        private async Task UpdateCountersTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var counterAllSelector = new CounterAllSelector(connectionPool))
            using (var counterUpdater = new CounterUpdater(connection))
            {
                // All counters are loaded by one awaited select before the first update runs.
                foreach (DCounter tuple in await counterAllSelector.SelectAsync())
                {
                    tuple.SpecifyDateTimeKind();
                    await counterUpdater.UpdateAsync(tuple);
                }
            }
        }

        private async Task UpdateChangeSetDataTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var selector = new ChangesetDataSelectorLimit(connectionPool))
            using (var updater = new ChangesetDataUpdater(connection))
            {
                // Changeset data is read in pages through the limit/offset selector below, and
                // each item is written back as it is enumerated.
                foreach (var dChangesetData in selector.Enumerate())
                {
                    dChangesetData.SpecifyDateTimeKind();
                    await updater.UpdateAsync(dChangesetData);
                }
            }
        }

        /// <summary>
        /// Writes one history row per call with a single prepared command whose parameters are
        /// overwritten on every call, so calls on one instance must not overlap.
        /// </summary>
        private class HistoryItemUpdaterOld : IDisposable
        {
            private readonly SQLiteCommand _command;

            private readonly SQLiteParameter _paramId;
            private readonly SQLiteParameter _paramObjectId;
            private readonly SQLiteParameter _paramReason;
            private readonly SQLiteParameter _paramCreatorId;
            private readonly SQLiteParameter _paramCreated;
            private readonly SQLiteParameter _paramObject;

            public HistoryItemUpdaterOld(SQLiteConnection connection)
            {
                // REPLACE in SQLite deletes any row that conflicts on a unique key such as id and
                // inserts the new one, so writing an existing item replaces it instead of failing.
                _command = new SQLiteCommand(connection)
                {
                    CommandText =
                        "REPLACE INTO [history_items] ([id], [object_id], [reason], [creator_id], [created], [object]) VALUES (@id, @objectId, @reason, @creatorId, @created, @object)"
                };

                _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
                _paramObjectId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@objectId" };
                _paramReason = new SQLiteParameter { DbType = DbType.String, ParameterName = "@reason" };
                _paramCreatorId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@creatorId" };
                _paramCreated = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@created" };
                _paramObject = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@object" };

                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramObjectId);
                _command.Parameters.Add(_paramReason);
                _command.Parameters.Add(_paramCreatorId);
                _command.Parameters.Add(_paramCreated);
                _command.Parameters.Add(_paramObject);
            }

            public async Task UpdateAsync(DHistoryItem historyItem)
            {
                _paramId.Value = historyItem.Id;
                _paramObjectId.Value = historyItem.ObjectId;
                _paramReason.Value = historyItem.Reason;
                _paramCreatorId.Value = historyItem.CreatorId;
                // Created is bound as DbType.DateTime, so how the value is stored depends on the
                // provider's date settings.
                _paramCreated.Value = historyItem.Created;

                // The object is protobuf-serialized to a byte array and bound as a blob; the
                // stream is released once the bytes are copied out.
                using (MemoryStream ms = new MemoryStream())
                {
                    ProtoSerializer.Serialize(ms, historyItem.Object);
                    _paramObject.Value = ms.ToArray();
                }
                // The command is bound to the connection given to the constructor, so that
                // connection must be open before the first call.
                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Reads whole DChangesetData records stored as protobuf blobs in the data column, one page
        /// at a time.
        /// </summary>
        public class ChangesetDataSelectorLimit : IDisposable, IDataSelectorLimit<DChangesetData>
        {
            private readonly IConnectionPool _connectionPool;
            private readonly SQLiteCommand _command;

            private readonly SQLiteParameter _paramLimit;
            private readonly SQLiteParameter _paramOffset;

            public ChangesetDataSelectorLimit(IConnectionPool connectionPool)
            {
                _connectionPool = connectionPool;

                // The command has no connection of its own; Select runs it through the pool's
                // ExecuteCommand.
                _command = new SQLiteCommand
                {
                    CommandText = "SELECT data FROM changeset_data ORDER BY id LIMIT ? OFFSET ?"
                };
                _paramLimit = new SQLiteParameter { DbType = DbType.Int32 };
                _paramOffset = new SQLiteParameter { DbType = DbType.Int64 };

                // The query uses positional placeholders, so limit must be added before offset to
                // match the order of the question marks.
                _command.Parameters.Add(_paramLimit);
                _command.Parameters.Add(_paramOffset);
            }

            public IEnumerable<DChangesetData> Select(int limit, int offset, CancellationToken ct)
            {
                return _connectionPool.ExecuteCommand(_command, () =>
                {
                    // Parameters are set inside the callback so they are bound right before the
                    // command runs.
                    _paramLimit.Value = limit;
                    _paramOffset.Value = offset;

                    using (var reader = _command.ExecuteReader())
                    {
                        List<DChangesetData> changesetDatas = new List<DChangesetData>();
                        // The whole page is read into a list before the reader closes;
                        // cancellation is checked before each row, so a cancelled read throws and
                        // returns no partial page.
                        while (reader.Read())
                        {
                            ct.ThrowIfCancellationRequested();
                            // The blob is cast straight to a byte array, so a NULL data value
                            // would fail here.
                            changesetDatas.Add(Deserialize((byte[])reader.GetValue(0)));
                        }
                        return changesetDatas;
                    }
                });
            }

            /// <summary>
            /// Turns one stored blob back into a DChangesetData with the same ProtoSerializer used
            /// for writes.
            /// </summary>
            private DChangesetData Deserialize(byte[] bytes)
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DChangesetData>(ms);
                }
            }

            /// <summary>
            /// Only the command is disposed; the connection pool stays open for its owner.
            /// </summary>
            public void Dispose()
            {
                _command.Dispose();
            }
        }
    }
}
