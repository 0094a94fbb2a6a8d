/*
 * Moves the database to version 20220210 by reading the records of several tables, passing each
 * one through DateTimeAnalyzer.SpecifyDateTimeKind, and writing it back. UpdateMainAsync runs the
 * table passes one after another, each awaited before the next starts: objects, history items,
 * notifications, inheritable access, counters, then changeset data. Reads go through a connection
 * pool built from the main connection, while the updaters write through that connection directly.
 * The messages database is handled separately by S20220210Core. Two nested helpers support the
 * passes: a history-item writer built on one reusable REPLACE command, and a reader that fetches
 * changeset data one page at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server.UpdateScripts
{
    partial class S20220210 : DatabaseUpdateScript
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20220210));
        /// <summary>
        /// The version this script reports as reached once it has run; it matches the number in the
        /// class name.
        /// </summary>
        public override int PragmaToVersion => 20220210;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // The selector classes take an IConnectionPool, so the connection is wrapped once here
            // and the same pool is handed to every pass that reads.
            var connectionPool = connection.AsConnectionPool();

            await UpdateObjectsTableAsync(connection, connectionPool);
            await UpdateHistoryItemsTableAsync(connection);
            await UpdateNotificationsTableAsync(connection, connectionPool);
            await UpdateInheritableAccessTableAsync(connection, connectionPool);
            await UpdateCountersTableAsync(connection, connectionPool);
            await UpdateChangeSetDataTableAsync(connection, connectionPool);
        }

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // Only messagesConnection is used here, and GetMessage is passed to the core routine
            // as a delegate.
            await Welletec.Pilot.Core.UpdateScripts.S20220210Core.UpdateMessagesAsync(messagesConnection, S20261103_MessageSequence.GetMessage);
        }

        /// <summary>
        /// The selector yields key/collection pairs. Every AccessRecord in a collection is
        /// normalized, and the whole list is then written back under its key, so each key gets one
        /// update call.
        /// </summary>
        private async Task UpdateInheritableAccessTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var accessSelector = new InheritableAccessAllSelector(connectionPool))
            using (var accessUpdater = new InheritableAccessUpdater(connection))
            {
                var access = await accessSelector.SelectAsync();
                foreach (var accesses in access)
                {
                    var accessList = new List<AccessRecord>();
                    foreach (var accessRecord in accesses.Value)
                    {
                        // Here the return value of SpecifyDateTimeKind is kept, so the list holds
                        // the records it returns rather than the originals.
                        var modified = DateTimeAnalyzer.SpecifyDateTimeKind(accessRecord);
                        accessList.Add(modified);
                    }
                    await accessUpdater.UpdateAsync(accesses.Key, accessList);
                }
            }
        }

        /// <summary>
        /// Each notification arrives as a tuple: Item1 is the key passed to the updater and Item2
        /// is the notification itself.
        /// </summary>
        private async Task UpdateNotificationsTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var notificationSelector = new NotificationAllSelector(connectionPool))
            using (var notificationUpdater = new NotificationUpdater(connection))
            {
                var notifications = await notificationSelector.SelectAsync();
                foreach (var notification in notifications)
                {
                    // The return value is discarded, so this step relies on the call changing
                    // Item2 itself before it is written.
                    DateTimeAnalyzer.SpecifyDateTimeKind(notification.Item2);
                    await notificationUpdater.UpdateAsync(notification.Item1, notification.Item2);
                }
            }
        }

        private async Task UpdateObjectsTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectSelector = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // The guid selector is passed in so the object selector can decide which objects
                // to return. CancellationToken.None means this pass cannot be cancelled.
                var selectedObjects = objectSelector.EnumerateToUpdate(guidsSelector, CancellationToken.None);
                foreach (var selectedObject in selectedObjects)
                {
                    DateTimeAnalyzer.SpecifyDateTimeKind(selectedObject);
                    await objectUpdater.UpdateAsync(selectedObject);
                }
            }
        }

        /// <summary>
        /// Writes history items through one prepared command whose six parameters are bound once in
        /// the constructor. Each UpdateAsync call overwrites the shared parameter values, so calls
        /// must be awaited one at a time. Dispose releases the command.
        /// </summary>
        class HistoryItemUpdaterOld : IDisposable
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
                // REPLACE INTO removes any row that conflicts on a unique key and then inserts the
                // new one, so writing an existing id overwrites that row instead of failing.
                _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [history_items] ([id], [object_id], [reason], [creator_id], [created], [object]) VALUES (@id, @objectId, @reason, @creatorId, @created, @object)" };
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
                _paramCreated.Value = historyItem.Created;
                using (var ms = new MemoryStream())
                {
                    // The nested object is serialized with the protobuf serializer into a byte
                    // array, which is stored as a blob in the object column.
                    ProtoSerializer.Serialize(ms, historyItem.Object);
                    _paramObject.Value = ms.ToArray();
                }
                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Each counter is normalized in place and then written back.
        /// </summary>
        private async Task UpdateCountersTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var counterAllSelector = new CounterAllSelector(connectionPool))
            using (var counterUpdater = new CounterUpdater(connection))
            {
                var counters = await counterAllSelector.SelectAsync();
                foreach (var counter in counters)
                {
                    DateTimeAnalyzer.SpecifyDateTimeKind(counter);
                    await counterUpdater.UpdateAsync(counter);
                }
            }
        }

        /// <summary>
        /// Reads changeset_data in pages of limit rows starting at offset and returns each data
        /// blob as a DChangesetData. It implements IDataSelectorLimit, through which
        /// UpdateChangeSetDataTableAsync calls Enumerate.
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
                // The command has no connection of its own; it is handed to the pool's
                // ExecuteCommand together with the work to run. ORDER BY id keeps the pages in a
                // stable order: with limit 100 and offset 200, rows 201 to 300 in id order come
                // back. The ? placeholders are positional and bind in the order the parameters are
                // added, limit first and offset second.
                _command = new SQLiteCommand { CommandText = "SELECT data FROM changeset_data ORDER BY id LIMIT ? OFFSET ?" };

                _paramLimit = new SQLiteParameter { DbType = DbType.Int32 };
                _paramOffset = new SQLiteParameter { DbType = DbType.Int64 };

                _command.Parameters.Add(_paramLimit);
                _command.Parameters.Add(_paramOffset);
            }

            /// <summary>
            /// Each page is read completely into a list before it is returned. Cancellation is
            /// checked once per row and throws OperationCanceledException.
            /// </summary>
            public IEnumerable<DChangesetData> Select(int limit, int offset, CancellationToken ct)
            {
                return _connectionPool.ExecuteCommand(_command, () =>
                {
                    _paramLimit.Value = limit;
                    _paramOffset.Value = offset;
                    using (var reader = _command.ExecuteReader())
                    {
                        var res = new List<DChangesetData>();
                        while (reader.Read())
                        {
                            ct.ThrowIfCancellationRequested();
                            // Column 0 is cast straight to byte[], so the data column is expected
                            // to hold a blob.
                            res.Add(Deserialize((byte[])reader.GetValue(0)));
                        }

                        return res;
                    }
                });
            }

            private DChangesetData Deserialize(byte[] bytes)
            {
                using (var ms = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DChangesetData>(ms);
                }
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Each changeset data record is normalized in place and written back through
        /// ChangesetDataUpdater, with no cancellation possible.
        /// </summary>
        private async Task UpdateChangeSetDataTableAsync(SQLiteConnection connection, IConnectionPool connectionPool)
        {
            using (var selector = new ChangesetDataSelectorLimit(connectionPool))
            using (var updater = new ChangesetDataUpdater(connection))
            {
                var changesetDatas = selector.Enumerate(CancellationToken.None);
                foreach (var dChangesetData in changesetDatas)
                {
                    DateTimeAnalyzer.SpecifyDateTimeKind(dChangesetData);
                    await updater.UpdateAsync(dChangesetData);
                }
            }
        }
    }
}
