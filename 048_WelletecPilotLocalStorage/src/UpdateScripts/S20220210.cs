/*
 * Migrates to version 20220210 by re-reading records, calling SpecifyDateTimeKind on each, and
 * writing them back. It covers objects, notifications, history items, local changesets and
 * not-applied changesets, in that fixed order. Each table step creates and disposes its own
 * selector and writer on the shared connection. The nested HistoryItemUpdaterOld writes history
 * items into history_items with named parameters, putting the item's fields in columns and its
 * Object as a protobuf blob.
 */
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using log4net;
using System.Data.SQLite;
using System.Threading.Tasks;
using System;
using System.Data;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal partial class S20220210 : UpdateDatabaseScript
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20220210));

        public override long Version
        {
            get { return 20220210; }
        }

        /// <summary>
        /// Objects are handled first and not-applied changesets last; each step finishes its table
        /// before the next begins.
        /// </summary>
        public override void PreUpdate(SQLiteConnection connection)
        {
            UpdateObjectsTable(connection);
            UpdateNotificationsTable(connection);
            UpdateHistoryItemsTable(connection);
            UpdateLocalChangesetTable(connection);
            UpdateNotAppliedChangesetTable(connection);
        }

        /// <summary>
        /// ToArray finishes reading all notifications before the first insert, so the table is not
        /// written while its reader is still open.
        /// </summary>
        private void UpdateNotificationsTable(SQLiteConnection connection)
        {
            using (var selector = new NotificationAllSelector(connection))
            using (var inserter = new NotificationInserter(connection))
            {
                var notifications = selector.Select().ToArray();
                foreach (var notification in notifications)
                {
                    notification.SpecifyDateTimeKind();
                    inserter.Insert(notification);
                }
            }
        }

        /// <summary>
        /// Every object is written back, even if SpecifyDateTimeKind left it unchanged.
        /// </summary>
        private void UpdateObjectsTable(SQLiteConnection connection)
        {
            using (var allGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var allSelectorLimit = new ObjectsAllSelectorLimit(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                foreach (var obj in allSelectorLimit.EnumerateToUpdate(allGuidsSelector))
                {
                    obj.SpecifyDateTimeKind();
                    objectUpdater.Update(obj);
                }
            }
        }

        /// <summary>
        /// Local changesets are rewritten in place through the updater, without clearing the table
        /// first.
        /// </summary>
        private void UpdateLocalChangesetTable(SQLiteConnection connection)
        {
            using (var changesetSelector = new LocalChangesetSelector(connection))
            using (var changesetUpdater = new LocalChangesetUpdater(connection))
            {
                var changesets = changesetSelector.Select().ToArray();

                foreach (var changeset in changesets)
                {
                    changeset.SpecifyDateTimeKind();
                    changesetUpdater.Update(changeset);
                }
            }
        }

        /// <summary>
        /// Unlike local changesets, this table is cleared and refilled. The array must be built
        /// before Delete, or the rows would be lost before they are re-inserted.
        /// </summary>
        private void UpdateNotAppliedChangesetTable(SQLiteConnection connection)
        {
            using (var selector = new NotAppliedChangesetSelector(connection))
            using (var updater = new NotAppliedChangesetUpdater(connection))
            using (var deletor = new NotAppliedChangesetAllDeletor(connection))
            {
                var changesets = selector.Select().ToArray();
                deletor.Delete();
                foreach (var changeset in changesets)
                {
                    changeset.SpecifyDateTimeKind();
                    updater.Update(changeset);
                }
            }
        }

        /// <summary>
        /// Prepared REPLACE into history_items whose parameters are bound by name, so the order in
        /// which they are added does not matter.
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
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "REPLACE INTO [history_items] ([id], [object_id], [reason], [creator_id], [created], [object]) VALUES (@id, @objectId, @reason, @creatorId, @created, @object)"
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

            /// <summary>
            /// Copies each field into its parameter and awaits the statement. Because the
            /// parameters are shared, a second call must not start before the first one's await
            /// completes.
            /// </summary>
            public async Task UpdateAsync(DHistoryItem historyItem)
            {
                _paramId.Value = historyItem.Id;
                _paramObjectId.Value = historyItem.ObjectId;
                _paramReason.Value = historyItem.Reason;
                _paramCreatorId.Value = historyItem.CreatorId;
                _paramCreated.Value = historyItem.Created;
                _paramObject.Value = Serialize(historyItem);
                await _command.ExecuteNonQueryAsync();
            }

            /// <summary>
            /// Synchronous wrapper that blocks on UpdateAsync for callers that cannot await.
            /// </summary>
            public void Update(DHistoryItem historyItem)
            {
                UpdateAsync(historyItem).GetAwaiter().GetResult();
            }

            public void Dispose()
            {
                _command.Dispose();
            }

            /// <summary>
            /// Serializes only historyItem.Object, not the whole item; the other fields already
            /// have their own columns. Being protected virtual, a subclass can change the blob
            /// format.
            /// </summary>
            protected virtual byte[] Serialize(DHistoryItem historyItem)
            {
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, historyItem.Object);
                    return stream.ToArray();
                }
            }
        }

    }
}
