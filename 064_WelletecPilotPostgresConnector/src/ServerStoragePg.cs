/*
 * Writes server data to PostgreSQL over one connection and transaction, which
 * BeginTransactionAsync opens and Dispose releases. Each write method builds a single command
 * object on that connection, awaits it and disposes it, so every write made between those two
 * calls belongs to the same transaction. The UseConnectionAsync override hands every action that
 * transaction's connection instead of drawing one from the data source, so BeginTransactionAsync
 * must come first. UpdateObjectsAsync serializes objects and sends them in one call or in chunks,
 * depending on their total size. UpdateChangesetAsync requests an advisory lock before it produces
 * a new changeset revision.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.PostgresConnector.Journal;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;
using DMetadata = Welletec.Pilot.DataClasses.DMetadata;
using INChange = Welletec.Pilot.DataClasses.INChange;

namespace Welletec.Pilot.PostgresConnector
{
  /// <summary>
  /// A PostgreSQL-based implementation of <see cref="IServerStorage"/> that writes data to the database.
  /// Provides methods for updating metadata, objects, changesets, people, settings, counters, rules, history items,
  /// notifications, subscriptions, external tasks and file archives over the connection opened by
  /// <see cref="BeginTransactionAsync"/>.
  /// </summary>
  /// <remarks>The connection is released in the <see cref="Dispose"/> method.</remarks>
  public class ServerStoragePg : ServerStorageReaderPg, IServerStorage, IJournalStorage
  {


    /// <summary>
    /// Byte threshold for the summed serialized size of objects in UpdateObjectsAsync; above it,
    /// objects go to the database in chunks of BATCH_SIZE. With the constructor's default, any
    /// non-empty list whose serialized total is larger than the fallback value is chunked.
    /// </summary>
    private readonly long _maxRequestSize;
    /// <summary>
    /// Null until BeginTransactionAsync runs; owned by this instance and disposed in Dispose.
    /// </summary>
    private NpgsqlConnection? _connection;
    private const string PEOPLE_TABLE_NAME = "people";
    private const string ORG_UNITS_TABLE_NAME = "organisationunits";
    private const string METADATA_TABLE_NAME = "metadata";
    /// <summary>
    /// Fixed key passed to the advisory lock command in UpdateChangesetAsync, so every changeset
    /// revision assignment asks for the same lock.
    /// </summary>
    private const long CHANGESET_LOCK_ID = 77788889999L;
    /// <summary>
    /// Number of objects sent per UpdateMultipleAsync call when the serialized total exceeds
    /// _maxRequestSize.
    /// </summary>
    private const int BATCH_SIZE = 10000;
    public ServerStoragePg(NpgsqlDataSource dataSource, long? maxRequestSize = default) : base(dataSource)
    {
      // A null argument falls back to the built-in limit; a caller-supplied zero makes any
      // non-empty multi-item update go down the chunked path.
      _maxRequestSize = maxRequestSize ?? 500674086;
    }

    /// <summary>
    /// Always throws; the transaction can only be opened asynchronously, because the connection is
    /// opened with OpenAsync.
    /// </summary>
    public ITransaction BeginTransaction()
    {
      throw new NotSupportedException("use BeginTransactionAsync instead");
    }
    /// <summary>
    /// Creates and opens a new connection, stores it for all later calls, and wraps a ReadCommitted
    /// transaction in PgTransaction for the caller to commit or roll back. Under ReadCommitted,
    /// each statement sees only data committed before that statement began.
    /// </summary>
    public async Task<ITransaction> BeginTransactionAsync()
    {
      _connection = _dataSource.CreateConnection();
      await _connection.OpenAsync();
      return new PgTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
    }
    /// <summary>
    /// Ignores the data source and passes the transaction connection to the action; the
    /// null-forgiving operator means a call made before BeginTransactionAsync hands the action
    /// null.
    /// </summary>
    protected override Task<T> UseConnectionAsync<T>(Func<NpgsqlConnection, Task<T>> action) => action(_connection!);
    /// <summary>
    /// Adapts void actions to the generic override by returning a throwaway true, so reads and
    /// writes share one connection path.
    /// </summary>
    private Task UseConnectionAsync(Func<NpgsqlConnection, Task> action) => UseConnectionAsync<bool>(async c =>
     {
       await action(c);
       return true;
     });
    public Task UpdateMetadataAsync(DMetadata metadata)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new MetadataUpdater(connection);
        await command.UpdateAsync(metadata);
      });
    }


    /// <summary>
    /// Only the new state of the change is written, together with previousLastChange; the change's
    /// other contents are not passed on.
    /// </summary>
    public Task UpdateObjectAsync(INChange change, long previousLastChange)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new ObjectUpdater(connection);
        await updater.UpdateAsync(change.New, previousLastChange);
      });
    }

    /// <summary>
    /// With exactly one item, the object is written through ObjectUpdater without serialization
    /// here. An empty list reaches the batch path with no tuples and a size of 0, so it makes one
    /// UpdateMultipleAsync call with an empty list.
    /// </summary>
    public Task UpdateObjectsAsync(List<(DChange changes, long previousLastChange)> items)
    {
      if (items.Count == 1)
      {
        return UseConnectionAsync(async connection =>
        {
          using var updater = new ObjectUpdater(connection);
          var item = items.First();
          await updater.UpdateAsync(item.changes.New, item.previousLastChange);
        });
      }

      var tuples = new List<(Guid, long, byte[], long)>();
      long size = 0;
      using (var stream = new MemoryStream())
      {
        foreach (var item in items)
        {
          // Truncating also moves the position back to 0; without this, each object's bytes would
          // be appended after the previous object's bytes, and ToArray would return the
          // concatenation.
          stream.SetLength(0);
          var dbject = item.changes.New;
          ProtoSerializer.Serialize(stream, dbject);
          // ToArray copies the bytes, so each tuple keeps its own array even though the stream is
          // reused.
          var temp = stream.ToArray();
          tuples.Add((dbject.Id, dbject.LastChange, temp, item.previousLastChange));
          // The size is summed over all items before any database call, so the chunked-or-single
          // choice below depends on the whole list.
          size += temp.Length;
        }
      }
      // Example: 25,000 items whose total size is over the limit are sent as chunks of 10,000,
      // 10,000 and 5,000 (i = 0, 10,000, 20,000), each in its own call within the same
      // transaction.
      if (size > _maxRequestSize)
      {
        return UseConnectionAsync(async connection =>
        {
          using var updater = new ObjectsUpdaterBatch(connection);
          for (int i = 0; i < items.Count; i += BATCH_SIZE)
          {
            var itemsToUpdate = tuples.Skip(i).Take(BATCH_SIZE).Select(x => (x.Item1, x.Item2, x.Item3, x.Item4)).ToList();
            await updater.UpdateMultipleAsync(itemsToUpdate);
          }
        });
      }
      // When the total is within the limit, every tuple goes in a single UpdateMultipleAsync call.
      return UseConnectionAsync(async connection =>
      {
        using var updater = new ObjectsUpdaterBatch(connection);
        await updater.UpdateMultipleAsync(tuples);
      });
    }

    public Task UpdateChangesetAsync(DChangeset changeset)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new ChangesetUpdater(connection);
        await updater.UpdateAsync(changeset);
      });
    }

    /// <summary>
    /// The lock is requested before LastChangeUpdater produces the revision; that revision is then
    /// stored in changeset.Id and returned, so the caller's changeset object carries the new id.
    /// </summary>
    public Task<long> UpdateChangesetAsync(DChangeset changeset, List<(DChange change, long lastChange)> items)
    {
      return UseConnectionAsync(async connection =>
      {
        using var lockCommand = new AdvisoryLockCommand(connection);      
        using var updater = new LastChangeUpdater(connection);
        await lockCommand.TryAcquireAdvisoryLockAsync(CHANGESET_LOCK_ID);
        var newRev = await updater.ExecuteAsync(changeset, items);
        changeset.Id = newRev;
        return newRev;
      });
    }

    public Task UpdatePersonAsync(DPerson person, string hash)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new PersonUpdater(connection);
        await updater.UpdateAsync(person, hash);
      });
    }

    public Task UpdatePersonPasswordAsync(int personId, string hash)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new PersonPasswordUpdater(connection);
        await updater.UpdateAsync(personId, hash);
      });
    }

    /// <summary>
    /// Requests a lock on the people table through the transaction connection; the
    /// organisation-unit method below differs only in the table name.
    /// </summary>
    public Task LockPeopleTableAsync()
    {
      return UseConnectionAsync(async connection =>
      {
        using var lockCommand = new LockTableCommand(connection, PEOPLE_TABLE_NAME);
        await lockCommand.LockTableAsync();
      });
    }

    public Task LockOrgUnitTableAsync()
    {
      return UseConnectionAsync(async connection =>
      {
        using var lockCommand = new LockTableCommand(connection, ORG_UNITS_TABLE_NAME);
        await lockCommand.LockTableAsync();
      });
    }

    public Task LockMetadataTableAsync()
    {
      return UseConnectionAsync(async connection =>
      {
        // Held to the end of the transaction, so metadata updates (version check and increment)
        // run one at a time.
        using var lockCommand = new LockTableCommand(connection, METADATA_TABLE_NAME);
        await lockCommand.LockTableAsync();
      });
    }

    public Task UpdatePersonDataAsync(DPerson person)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new PersonDataUpdater(connection);
        await updater.UpdateAsync(person);
      });
    }

    public Task UpdateOrganisationUnitAsync(DOrganisationUnit organisationUnit)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new OrganizationUnitUpdater(connection);
        await updater.UpdateAsync(organisationUnit);
      });
    }

    public Task DeleteNotificationsAsync(int personId)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new NotificationDeleter(connection);
        await updater.DeleteAsync(personId);
      });
    }

    public Task InsertNotificationAsync(int userId, DNotificationChangeset notifications)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new NotificationInserter(connection);
        await updater.InsertAsync(userId, notifications);
      });
    }

    public Task UpdateSettingsAsync(string userKey, DSettingsCollection value)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new SettingsUpdater(connection);
        await updater.UpdateAsync(userKey, value);
      });
    }

    public Task UpdateCounterAsync(DCounter counter)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new CounterUpdater(connection);
        await updater.UpdateAsync(counter);
      });
    }

    public Task DeleteCounterAsync(string name)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new CounterDeleter(connection);
        await updater.DeleteAsync(name);
      });
    }

    public Task AddRuleAsync(DRule dRule)
    {
      return UseConnectionAsync(async connection =>
      {
        using var updater = new RuleUpdater(connection);
        await updater.UpdateAsync(dRule);
      });
    }

    /// <summary>
    /// The changeset data row is written before the rule is linked to its Identity, so the link is
    /// created after the data it refers to.
    /// </summary>
    public Task AddChangesetRuleAsync(Guid ruleId, DChangesetData changeset)
    {
      return UseConnectionAsync(async connection =>
      {
        using var ruleChangesetDataUpdater = new RuleChangesetDataUpdater(connection);
        using var changesetDataUpdater = new ChangesetDataUpdater(connection);
        await changesetDataUpdater.UpdateAsync(changeset);
        await ruleChangesetDataUpdater.UpdateAsync(ruleId, changeset.Identity);

      });
    }

    /// <summary>
    /// The rule's link is removed first, so the checker sees the state after this removal; the
    /// changeset data row itself is deleted only when CheckAsync returns false for its id.
    /// </summary>
    public Task DeleteChangesetDataAsync(Guid changesetDataId, Guid ruleId)
    {
      return UseConnectionAsync(async connection =>
      {
        using var ruleChangesetDataDeletor = new RuleChangesetDataDeletor(connection);
        using var ruleChangesetChecker = new RuleChangesetChecker(connection);
        using var changesetDataDeletor = new ChangesetDataDeletor(connection);
        await ruleChangesetDataDeletor.DeleteAsync(ruleId, changesetDataId);
        if (await ruleChangesetChecker.CheckAsync(changesetDataId) == false)
        {
          await changesetDataDeletor.DeleteAsync(changesetDataId);
        };
      });
    }

    public Task AddHistoryItemAsync(DHistoryItem historyItem)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new HistoryItemUpdater(connection);
        await command.UpdateAsync(historyItem);
      });
    }

    public Task DeleteHistoryItemsByObjectIdAsync(Guid objectId)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new HistoryItemDeletor(connection);
        await command.DeleteAsync(objectId);
      });
    }

    public Task UpdateInheritableAccessAsync(Guid objectId, List<AccessRecord> records)
    {
      return UseConnectionAsync(async connection =>
      {

        using var command = new InheritableAccessUpdater(connection, true);
        await command.UpdateAsync(objectId, records);
      });
    }

    public Task AddFileArchiveRecordAsync(Guid id, string name)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new FAListEntryInserter(connection);
        // The record is stamped with the current time converted to UTC, which matches
        // DateTime.UtcNow.
        await command.InsertAsync(id, name, DateTime.Now.ToUniversalTime(), false);
      });
    }
    public Task DeleteFileArchiveRecordAsync(Guid id)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new FAListEntryDeleter(connection);
        await command.DeleteAsync(id);
      });
    }

    /// <summary>
    /// Unlike AddFileArchiveRecordAsync, the caller supplies the date and the writable flag, and
    /// they are passed through unchanged.
    /// </summary>
    public Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool newIsWritable)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new FAListEntryRenamer(connection);
        await command.RenameAsync(id, newName, date, newIsWritable);
      });
    }

    public Task MediateMoveFileBetweenFasAsync(Guid fileId, Guid objectId, Guid toFaId)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new FArMediatorFilesUpdater(connection);
        await command.UpdateAsync(fileId, objectId, toFaId);
      });
    }

    public Task MediateAddFileToFileArchiveAsync(Guid fileId, Guid objectId, Guid toFaId)
    {
      return UseConnectionAsync(async connection =>
      {

        using var command = new FAMediatorFilesAdder(connection);
        await command.AddAsync(fileId, objectId, toFaId);
      });
    }

    public Task MediateRemoveFileFromFileArchiveAsync(Guid fileId)
    {
      return UseConnectionAsync(async connection =>
       {
         using var command = new FAMediatorFilesDeleter(connection);
         await command.DeleteAsync(fileId);
       });
    }

    public Task UpdateDatabaseIdAsync(Guid databaseId)
    {
      return UseConnectionAsync(async connection =>
      {
        using var command = new DatabaseIdUpdater(connection);
        await command.UpdateAsync(databaseId);
      });
    }
    /// <summary>
    /// The base is disposed before the connection; _connection is still null if
    /// BeginTransactionAsync was never called, and the null-conditional call skips it.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      _connection?.Dispose();
    }

    /// <summary>
    /// This and the following subscription and external-task members follow the same pattern: one
    /// command per call, run on the transaction connection.
    /// </summary>
    public Task AddUserActionAsync(DUserAction userAction) =>
      UseConnectionAsync(async connection =>
      {
        using var writer = new UserActionWriter(connection);
        await writer.InsertUserActionAsync(userAction);
      });

    public Task AddSubscriptionAsync(Guid objId, int personId) =>
     UseConnectionAsync(async connection =>
     {
      using var command = new SubscriptionsUpdater(connection);
      await command.UpdateAsync(objId, personId);
     });

    public Task RemoveSubscriptionAsync(Guid objId, int personId) =>
      UseConnectionAsync(async connection =>
      {
       using var command = new SubscriptionsDeletor(connection);
       await command.DeleteAsync(objId, personId);
      });

    public Task CreateExternalTaskAsync(DExternalTask task) =>
      UseConnectionAsync(async connection =>
      {
        using var command = new ExternalTaskCreator(connection);
        await command.CreateAsync(task.Id, task.Type, task.SourceId, task.ObjectId, task.ProjectId, task.GroupId, task.InitiatorId, task.DateCreated, task.TaskData);
      });

    /// <summary>
    /// The updater's boolean result is returned to the caller unchanged.
    /// </summary>
    public Task<bool> UpdateExternalTaskAsync(DExternalTask task) =>
     UseConnectionAsync(async connection =>
     {
      using var command = new ExternalTaskUpdater(connection);
      return await command.UpdateAsync(task);
     });

    public Task CancelExternalTaskAsync(Guid id) =>
     UseConnectionAsync(async connection =>
     {
      using var command = new ExternalTaskCanceler(connection);
      await command.ExecuteAsync(id);
     });

    /// <summary>
    /// Uses the same advisory lock command as UpdateChangesetAsync but with a key chosen by the
    /// caller; the command's own result is not passed back.
    /// </summary>
    public Task TryAcquireLockAsync(long lockId) =>
        UseConnectionAsync(async connection =>
        {
          using var command = new AdvisoryLockCommand(connection);
          await command.TryAcquireAdvisoryLockAsync(lockId);
        });
  }
}
