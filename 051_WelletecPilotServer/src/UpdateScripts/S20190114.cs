/*
 * Repairs parent–child links in the main database. It streams objects from
 * ObjectsAllSelectorLimitOld in batches of 10000 and records two things: which object lists each
 * child in its Children collection, and which parent each object names in its own ParentId. Where
 * the two disagree, the child is grouped under the object that lists it. UpdateBrokenParentsAsync
 * then removes the qualifying entries from those parents and stamps every edit with one new
 * changeset. That changeset is written after the parent objects, and only if at least one parent
 * was saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20190114 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190114;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Keyed by child id, valued by the id of the object whose Children lists it. If
            // several objects list the same child, the last one enumerated wins.
            var parentToChild = new Dictionary<Guid, Guid>();
            // Keyed by object id, valued by that object's own ParentId. Objects with an empty
            // ParentId are left out, so their children are always treated as mismatched.
            var childToParent = new Dictionary<Guid, Guid>();

            var pool = connection.AsConnectionPool();
            using (var objectsGuidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var selector = new ObjectsAllSelectorLimitOld(pool))
            {
                foreach (var obj in selector.EnumerateToUpdate(objectsGuidsSelector, cancel: CancellationToken.None, updBatchSize: 10000))
                {
                    foreach (var child in obj.Children)
                    {
                        parentToChild[child.ObjectId] = obj.Id;
                    }
                    if (obj.ParentId != Guid.Empty)
                        childToParent[obj.Id] = obj.ParentId;
                }
            }

            var parentsToFix = new Dictionary<Guid, List<Guid>>();
            foreach (var childGuid in parentToChild)
            {
                // A child is flagged when it has no recorded ParentId or when its ParentId differs
                // from the object listing it. Example: P lists C but C.ParentId is Q, so
                // parentsToFix[P] gets C. If C.ParentId is P, nothing is recorded.
                if (!childToParent.TryGetValue(childGuid.Key, out var parentGuid) || childGuid.Value != parentGuid)
                {
                    if (!parentsToFix.ContainsKey(childGuid.Value))
                    {
                        parentsToFix[childGuid.Value] = new List<Guid>();
                    }
                    parentsToFix[childGuid.Value].Add(childGuid.Key);
                }
            }

            await UpdateBrokenParentsAsync(parentsToFix, connection);
        }

        private static async Task UpdateBrokenParentsAsync(Dictionary<Guid, List<Guid>> parentsToFix, SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var objSelector = new ObjectSelectorOld(pool))
            using (var objUpdater = new ObjectUpdaterOld(connection))
            using (var changesetSelector = new LastChangesetSelector(pool))
            using (var changesetUpdater = new ChangesetUpdaterOld(connection))
            {
                var lastChangeset = await changesetSelector.SelectAsync();
                // The new changeset id is one past the latest id, or 1 when no changeset exists
                // yet. For example, a last id of 41 gives 42.
                var changeset = new DChangeset { Id = (lastChangeset?.Id ?? 0) + 1, Identity = Guid.NewGuid() };
                foreach (var parentGuid in parentsToFix)
                {
                    var parent = await objSelector.SelectAsync(parentGuid.Key);
                    foreach (var childGuid in parentGuid.Value)
                    {
                        var child = await objSelector.SelectAsync(childGuid);
                        // Live children stay listed even when their links disagree. Only None or
                        // Deleted (now Alive or InRecycleBin) children are removed.
                        if (child != null && (child.StateInfo.State == ObjectState.Alive || child.StateInfo.State == ObjectState.InRecycleBin)) // old None, Deleted
                        {
                            parent.Children.RemoveAll(c => c.ObjectId == childGuid);
                            parent.LastChange = changeset.Id;
                            // The parent is saved once for each removed child, and each save
                            // carries the new changeset id in LastChange.
                            await objUpdater.UpdateAsync(parent);
                            changeset.Changed.Add(parent.Id);
                        }
                    }
                }
                // When no parent changed, no empty changeset row is written.
                if (changeset.Changed.Any())
                    await changesetUpdater.UpdateAsync(changeset);
            }
        }

        /// <summary>
        /// Writes one changeset row through a single command whose three parameters are created
        /// once and reused on every call.
        /// </summary>
        class ChangesetUpdaterOld : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramId;
            private readonly SQLiteParameter _paramIdentity;
            private readonly SQLiteParameter _paramData;

            public ChangesetUpdaterOld(SQLiteConnection connection)
            {
                // REPLACE overwrites any existing row with the same key instead of failing on the
                // conflict.
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "REPLACE INTO [changesets] (id, identity, data) VALUES (?,?,?)"
                };
                _paramId = new SQLiteParameter() { DbType = DbType.Int64 };
                _paramIdentity = new SQLiteParameter { DbType = DbType.Guid };
                _paramData = new SQLiteParameter { DbType = DbType.Binary };
                // The parameters are positional, so the order they are added in must match the id,
                // identity, data placeholders.
                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramIdentity);
                _command.Parameters.Add(_paramData);
            }

            public async Task UpdateAsync(DChangeset changeset)
            {
                _paramId.Value = changeset.Id;
                _paramIdentity.Value = changeset.Identity;
                using (var stream = new MemoryStream())
                {
                    // The whole changeset, including its Changed list, is serialized by
                    // ProtoSerializer and stored as bytes in the data column.
                    ProtoSerializer.Serialize(stream, changeset);
                    stream.Position = 0;
                    _paramData.Value = stream.ToArray();
                }
                await _command.ExecuteNonQueryAsync();
            }

            /// <summary>
            /// Only the command is disposed; the connection passed to the constructor stays with
            /// the caller.
            /// </summary>
            public void Dispose()
            {
                _command.Dispose();
            }
        }
    }
}
