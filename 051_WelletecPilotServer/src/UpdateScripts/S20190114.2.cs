/*
 * Finds objects that a parent lists as a child but whose own ParentId does not name that parent,
 * and drops those links when the child is in state None or Deleted. UpdateMainAsync reads all
 * objects in batches and builds two maps: child to listing parent, and object to its own ParentId.
 * Mismatches are grouped by listing parent and passed to UpdateBrokenParentsAsync. That method
 * rewrites the affected parents under one new changeset id and stores the changeset through the
 * private ChangesetUpdaterOld.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
	/// <summary>
	/// find broken links and generate changeset for try to fix it
	/// </summary>
	public class S20190114 : DatabaseUpdateScript
	{
		public override int PragmaToVersion => 20190114;

		public override async Task UpdateMainAsync(SQLiteConnection connection)
		{
			var parentForChild = new Dictionary<Guid, Guid>();
            var parentFromObject = new Dictionary<Guid, Guid>();
            var connectionPool = connection.AsConnectionPool();
			using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
			using (var selector = new ObjectsAllSelectorLimitOld(connectionPool))
			{
				// Objects are read in batches of 10000 rather than all at once.
				var batch = selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000);
				foreach (var obj in batch)
				{
					foreach (var child in obj.Children)
					{
						// If several parents list the same child, the last one enumerated wins, so
						// only that parent is checked for this child.
						parentForChild[child.ObjectId] = obj.Id;
					}

					// An empty ParentId is not recorded, so a listed child with no parent always
					// counts as mismatched below.
					if (obj.ParentId != Guid.Empty)
					{
						parentFromObject[obj.Id] = obj.ParentId;
					}
				}
			}

			var parentsToFix = new Dictionary<Guid, List<Guid>>();
			foreach (var childParentPair in parentForChild)
			{
				// Example: X is listed under P, but X.ParentId is Q or missing, so X is added to
				// parentsToFix[P].
				if (!parentFromObject.TryGetValue(childParentPair.Key, out var parentId) || childParentPair.Value != parentId)
				{
					if (!parentsToFix.ContainsKey(childParentPair.Value))
					{
						parentsToFix[childParentPair.Value] = new List<Guid>();
					}

					parentsToFix[childParentPair.Value].Add(childParentPair.Key);
				}
			}

			await UpdateBrokenParentsAsync(parentsToFix, connection);
		}
		
		private static async Task UpdateBrokenParentsAsync(Dictionary<Guid, List<Guid>> parentsToFix, SQLiteConnection connection)
		{
			var connectionPool = connection.AsConnectionPool();
			using (var selector = new ObjectSelectorOld(connectionPool))
			using (var updater = new ObjectUpdaterOld(connection))
			using (var lcs = new LastChangesetSelector(connectionPool))
			using (var changesetUpdater = new ChangesetUpdaterOld(connection))
			{
				var lastCs = await lcs.SelectAsync();
				// The new changeset id is one past the latest stored id, or 0 when no changeset
				// exists.
				var buildingChngst = new DChangeset { Id = lastCs == null ? 0 : lastCs.Id + 1, Identity = Guid.NewGuid() };

				foreach (var parentToFix in parentsToFix)
				{
					var parent = await selector.SelectAsync(parentToFix.Key);
					foreach (var childGuid in parentToFix.Value)
					{
						var child = await selector.SelectAsync(childGuid);
						// Only links to None or Deleted children are dropped; a child that is
						// not found is left in place because the null check fails.
						if (child?.StateInfo.State == ObjectState.None || child?.StateInfo.State == ObjectState.Deleted)
						{
							// Each dropped child causes another write of the parent and another
							// Add of its id to Changed.
							parent.Children.RemoveAll(c => c.ObjectId == childGuid);
							parent.LastChange = buildingChngst.Id;
							await updater.UpdateAsync(parent);
							buildingChngst.Changed.Add(parent.Id);
						}
					}
				}

				// A changeset row is written only if at least one parent changed; otherwise the
				// computed id stays unused.
				if (buildingChngst.Changed.Any())
				{
					await changesetUpdater.UpdateAsync(buildingChngst);
				}
			}
		}

		/// <summary>
		/// Writes one changeset row, storing its id, identity and protobuf-serialized body through
		/// a single reused command.
		/// </summary>
		private class ChangesetUpdaterOld : IDisposable
		{
			private readonly SQLiteCommand _command;

			private readonly SQLiteParameter _paramId;
			private readonly SQLiteParameter _paramIdentity;
			private readonly SQLiteParameter _paramData;

			public ChangesetUpdaterOld(SQLiteConnection connection)
			{
				// REPLACE INTO overwrites any existing row with the same key. The positional ?
				// markers bind in the order the parameters are added below, so that order must
				// match the column list.
				_command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changesets] (id, identity, data) VALUES (?,?,?)" };

				_paramId = new SQLiteParameter() { DbType = System.Data.DbType.Int64, };
				_paramIdentity = new SQLiteParameter() { DbType = System.Data.DbType.Guid, };
				_paramData = new SQLiteParameter() { DbType = System.Data.DbType.Binary, };

				_command.Parameters.Add(_paramId);
				_command.Parameters.Add(_paramIdentity);
				_command.Parameters.Add(_paramData);
			}

			/// <summary>
			/// Each call overwrites the shared parameter values before executing, so calls must not
			/// overlap.
			/// </summary>
			public async Task UpdateAsync(DChangeset changeset)
			{
				_paramId.Value = changeset.Id;
				_paramIdentity.Value = changeset.Identity;

				using (var memory = new MemoryStream())
				{
					ProtoSerializer.Serialize(memory, changeset);

					memory.Position = 0;

					_paramData.Value = memory.ToArray();
				}

				await _command.ExecuteNonQueryAsync();
			}

			public void Dispose()
			{
				_command.Dispose();
			}
		}
	}
}
