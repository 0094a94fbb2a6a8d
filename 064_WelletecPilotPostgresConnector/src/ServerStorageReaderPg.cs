/*
 * Reads server data from a PostgreSQL database through the Npgsql library, returning objects,
 * changesets, people, organisation units, settings, counters, rules, access records, file archive
 * entries, subscribers, user actions and external tasks. Most public methods pass a lambda to
 * UseConnectionAsync, which takes a new connection from the shared NpgsqlDataSource, opens it,
 * lets a selector object run one query on it, and then disposes both once the result is ready. No
 * connection outlives a single call, so the data source is the only state the calls share.
 * LoadObjects breaks this pattern by keeping one connection open across a lazy, batched
 * enumeration, and BackupDatabase throws instead of reading.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector.Journal;
using Welletec.Pilot.Server.Core;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Serves both the general storage reader interface and the journal reader interface from the
    /// same set of queries; every read opens its own connection, so one instance can serve many
    /// callers as far as this class's own state goes.
    /// </summary>
    public class ServerStorageReaderPg : IServerStorageReader, IJournalStorageReader, IDisposable
    {
        /// <summary>
        /// Protected so that a subclass overriding UseConnectionAsync or Dispose can reach the same
        /// data source; it is set once in the constructor and never replaced.
        /// </summary>
        protected readonly NpgsqlDataSource _dataSource;

        public ServerStorageReaderPg(NpgsqlDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// Virtual, so a subclass can change how every routed method obtains its connection in one
        /// place. The using keeps the connection alive until the awaited action has finished; if
        /// the task from action were returned without being awaited, the connection would be
        /// disposed while the query was still running.
        /// </summary>
        protected virtual async Task<T> UseConnectionAsync<T>(Func<NpgsqlConnection, Task<T>> action)
        {
            // CreateConnection returns an unopened connection, so it must be opened before any
            // selector can run a command on it.
            using var connection = _dataSource.CreateConnection();
            await connection.OpenAsync();
            return await action(connection);

        }

        public Task<DMetadata> LoadMetadataAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                // Each selector is disposed when its lambda finishes, before UseConnectionAsync
                // disposes the connection, because the usings unwind from the inside out.
                using var command = new MetadataSelector(connection);
                return await command.SelectAsync();
            });
        }

        public Task<DObject> LoadObjectAsync(Guid id)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new ObjectSelector(connection);
                return await command.SelectAsync(id);
            });
        }

        /// <summary>
        /// This is an iterator, so no work happens until the caller starts enumerating. The
        /// connection then stays open until the enumeration ends or the enumerator is disposed, and
        /// a caller that stops early without disposing it keeps the connection open. For example,
        /// with 250 ids and limit 100, the batches are ids 0–99, 100–199 and 200–249, and the
        /// fourth pass finds Skip(300) empty and stops. If limit is zero or negative, Take yields
        /// nothing, so the loop ends on its first pass without returning any objects.
        /// </summary>
        public IEnumerable<DObject> LoadObjects(int limit, IReadOnlyList<Guid> ids)
        {
            using var connection = _dataSource.CreateConnection();
            connection.Open();
            int offset = 0;
            // A single selector is created once and reused for every batch on the same open
            // connection.
            using var objectsListSelector = new ObjectsAllSelectorLimit(connection);
            while (true)
            {
                // ToList materialises the batch, so the emptiness check and the selector both see
                // the same ids.
                var portion = ids.Skip(offset).Take(limit).ToList();
                if (!portion.Any())
                    break;

                // A method that uses yield return and returns IEnumerable cannot use await, so the
                // asynchronous selector is blocked on here. Each batch is fully loaded before any
                // of its objects are yielded.
                var objects = objectsListSelector.SelectAsync(portion).GetAwaiter().GetResult();
                foreach (var dObject in objects)
                    yield return dObject;

                // The offset advances by limit and not by the number of objects returned, because
                // it counts positions in the ids list. A batch whose ids match fewer rows still
                // moves on to the next ids.
                offset += limit;
            }
        }

        public Task<long> GetObjectsCountAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var objectsCountSelector = new ObjectsCountSelector(connection);
                return await objectsCountSelector.SelectAsync();
            });
        }

        /// <summary>
        /// Pages by limit and offset over all objects. The token is passed only to the selector's
        /// query, so opening the connection in UseConnectionAsync does not observe it.
        /// </summary>
        public Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, CancellationToken ct)
        {
            return UseConnectionAsync(async connection =>
            {
                using var objectsAllSelectorLimit = new ObjectsAllSelectorLimit(connection);
                return await objectsAllSelectorLimit.SelectAsync(limit, offset, ct);
            });
        }

        public Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var guidsSelector = new ObjectsAllGuidsSelector(connection);
                return await guidsSelector.SelectAsync();
            });
        }

        /// <summary>
        /// Unlike LoadObjects, this sends every id through the same selector in one call on one
        /// connection and returns the whole result at once.
        /// </summary>
        public Task<IReadOnlyList<DObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            return UseConnectionAsync(async connection =>
            {
                using var objectsSelector = new ObjectsAllSelectorLimit(connection);
                return await objectsSelector.SelectAsync(ids);
            });
        }

        public Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last)
        {
            // T is given explicitly, so the lambda's result is treated as
            // IReadOnlyList<DChangeset> to match this method's return type.
            return UseConnectionAsync<IReadOnlyList<DChangeset>>(async connection =>
            {
                using var loader = new ChangesetSelector(connection);
                return await loader.SelectAsync(first, last);
            });
        }

        public Task<DChangeset> FindChangesetByIdentityAsync(Guid identity)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new ChangesetFinder(connection);
                return await loader.FindAsync(identity);
            });
        }

        public Task<DChangeset> GetLastChangesetAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new LastChangesetSelector(connection);
                return await loader.SelectAsync();
            });
        }

        /// <summary>
        /// Uses the same selector class as GetLastChangesetAsync but asks only for the identifier,
        /// and runs on its own connection.
        /// </summary>
        public Task<long> GetLastChangesetIdAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new LastChangesetSelector(connection);
                return await loader.SelectIdAsync();
            });
        }

        /// <summary>
        /// GetMaxPersonIdAsync and GetMaxOrganisationUnitIdAsync call different methods on the same
        /// selector class, and each opens a separate connection.
        /// </summary>
        public Task<int> GetMaxPersonIdAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new MaxSelector(connection);
                return await loader.GetMaxPersonIdAsync();
            });
        }

        public Task<int> GetMaxOrganisationUnitIdAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new MaxSelector(connection);
                return await loader.GetMaxOrganisationUnitIdAsync();
            });
        }

        public Task<IReadOnlyList<DPerson>> LoadPeopleAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new PersonSelector(connection);
                return await loader.SelectAsync();
            });
        }

        /// <summary>
        /// The selector applies the lastKnownChange filter. Organisation units have the same pair
        /// of methods, one for all rows and one filtered by change.
        /// </summary>
        public Task<IReadOnlyList<DPerson>> LoadPeopleChangedAsync(long lastKnownChange)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new PersonByLastChangeSelector(connection);
                return await loader.SelectAsync(lastKnownChange);
            });
        }

        /// <summary>
        /// The two LoadPersonAsync overloads look a person up by login or by id through different
        /// selector classes, and both return the person together with a string from the same query.
        /// </summary>
        public Task<ValueTuple<DPerson, string>> LoadPersonAsync(string login)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new PersonChecker(connection);
                return await loader.SelectAsync(login);
            });
        }

        public Task<ValueTuple<DPerson, string>> LoadPersonAsync(int id)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new PersonFinder(connection);
                return await loader.SelectAsync(id);
            });
        }

        public Task<DOrganisationUnit> GetOrganisationUnitAsync(int id)
        {
            return UseConnectionAsync(async connection =>
            {
                using var databaseSelector = new OrganizationUnitFinder(connection);
                return await databaseSelector.FindAsync(id);
            });
        }

        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var databaseSelector = new OrganizationUnitSelector(connection);
                return await databaseSelector.SelectAsync();
            });
        }

        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsChangedAsync(long lastKnownChange)
        {
            return UseConnectionAsync(async connection =>
            {
                using var databaseSelector = new OrganizationUnitByLastChangeSelector(connection);
                return await databaseSelector.SelectAsync(lastKnownChange);
            });
        }

        public Task<long> GetDatabaseVersionAsync()
        {
            return UseConnectionAsync<long>(async connection =>
            {
                using var databaseSelector = new DatabaseVersionSelector(connection);
                return await databaseSelector.GetVersionAsync();
            });
        }

        public Task<Guid> GetDatabaseIdAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var databaseSelector = new DatabaseIdSelector(connection);
                return await databaseSelector.GetIdAsync();
            });
        }

        public Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new NotificationSelector(connection);
                return await loader.SelectAsync(personId);
            });
        }

        public Task<DSettingsCollection> GetSettingsAsync(string userKey)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new SettingsSelector(connection);
                return await loader.SelectAsync(userKey);
            });
        }

        public Task<IReadOnlyList<string>> GetSettingsUserKeysAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new SettingsAllKeysSelector(connection);
                return await loader.SelectAsync();
            });
        }

        public Task<IReadOnlyList<string>> GetCommonSettingsUserKeysAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new CommonSettingsKeysSelector(connection);
                return await loader.SelectAsync();
            });
        }

        public Task<IReadOnlyList<string>> GetCounterNamesAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new CounterNamesSelector(connection);
                return await loader.SelectAsync();
            });
        }

        public Task<DCounter> GetCounterAsync(string name)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new CounterSelector(connection);
                return await loader.SelectAsync(name);
            });
        }

        public Task<IReadOnlyList<DCounter>> GetCountersAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new CounterAllSelector(connection);
                return await loader.SelectAsync();
            });
        }

        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new ChangesetDataByRuleIdSelector(connection);
                return await loader.SelectAsync(rule);
            });
        }

        /// <summary>
        /// T is stated explicitly for the same reason as in LoadChangesetsAsync. The limit is
        /// passed straight through to the selector.
        /// </summary>
        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule, int changesetsLimit)
        {
            return UseConnectionAsync<IReadOnlyList<DChangesetData>>(async connection =>
            {
                using var loader = new ChangesetDataByRuleIdWithLimitSelector(connection);
                return await loader.SelectAsync(rule, changesetsLimit);
            });
        }

        public Task<IReadOnlyList<DRule>> GetRulesAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new RulesAllSelector(connection);
                return await loader.SelectAsync();
            });
        }

        public Task<DHistoryItem> GetHistoryItemAsync(Guid id)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new HistoryItemSelector(connection);
                return await loader.SelectAsync(id);
            });
        }

        public Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId)
        {
            return UseConnectionAsync<IReadOnlyList<AccessRecord>>(async connection =>
            {
                using var loader = new InheritableAccessSelector(connection);
                return await loader.SelectAsync(objectId);
            });
        }

        /// <summary>
        /// The bulk overload hands the whole id sequence to one selector on one connection and gets
        /// back a dictionary keyed by object id instead of one list per call. The sequence is
        /// passed as is, so the selector enumerates it.
        /// </summary>
        public Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(
            IEnumerable<Guid> objIds)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new InheritableAccessBulkSelector(connection);
                return await loader.SelectAsync(objIds);
            });
        }

        public Task<IReadOnlyList<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>>
            GetFileArchivesAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new FAListSelector(connection);
                return await loader.SelectAsync();
            });
        }

        public Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync(Guid faId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new FAMediatorFilesSelector(connection);
                return await loader.SelectAsync(faId);
            });
        }

        public Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new FAMediatorAllFilesSelector(connection);
                return await loader.SelectAsync();
            });
        }

        /// <summary>
        /// The count over all archives and the count for one archive use different selector classes
        /// and return long.
        /// </summary>
        public Task<long> CountAllFilesArchiveEntriesAsync()
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new FAMediatorFilesCounter(connection);
                return await loader.CountAsync();
            });
        }

        public Task<long> CountFilesArchiveEntriesAsync(Guid faId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new FAMediatorFilesCounterByArchive(connection);
                return await loader.CountAsync(faId);
            });
        }

        /// <summary>
        /// Looks up a single file and returns the object and the archive it belongs to as a tuple.
        /// </summary>
        public Task<(Guid ObjectId, Guid FaId)> GetFaInfoByFileAsync(Guid fileId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new FAMediatorFileSelector(connection);
                return await loader.SelectAsync(fileId);
            });
        }

        /// <summary>
        /// All object ids go to the selector in one query, and the subscriber ids come back as one
        /// collection of ints.
        /// </summary>
        public Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new SubscriptionsBulkSelector(connection);
                return await loader.SelectAsync(objIds);
            });
        }

        /// <summary>
        /// The lambda is not async because the selector's Select method is synchronous. The query
        /// runs inside the lambda, and Task.FromResult wraps its finished result, so the returned
        /// task is already complete. The selector is disposed as the lambda returns, and the
        /// connection is disposed after that.
        /// </summary>
        public Task<List<DUserAction>> GetUserActionsAsync(int? personId, EventKind[] eventKinds, DateTime? startDate, DateTime? endDate,
            ulong? fromId, int count, int[] objectTypesIds)
        {
            return UseConnectionAsync(connection =>
            {
                using var c = new UserActionSelector(connection);
                return Task.FromResult(c.Select(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds));
            });
        }

        public Task<DExternalTask> GetExternalTaskAsync(Guid id)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new ExternalTaskSelector(connection);
                return await loader.SelectAsync(id);
            });
        }

        /// <summary>
        /// Every filter and the paging values are passed through unchanged, and filtering and
        /// paging are left to the selector.
        /// </summary>
        public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart,
            DateTime dateCreatedEnd, int limit, int offset)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new ExternalTaskListSelector(connection);
                return await loader.SelectAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset);
            });
        }

        /// <summary>
        /// The parameters arrive as (state, guid) but are passed to the selector as (guid, state).
        /// Keep that order in mind when changing either signature.
        /// </summary>
        public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new ExternalTasksSelectorByGroup(connection);
                return await loader.SelectByGroupAndStateAsync(guid, state);
            });
        }

        /// <summary>
        /// Returns whatever single task the selector reports as the first waiting one in the group.
        /// </summary>
        public Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid guid)
        {
            return UseConnectionAsync(async connection =>
            {
                using var loader = new ExternalTasksSelectorFirstWaitingByGroup(connection);
                return await loader.SelectFirstWaitingByGroupAsync(guid);
            });
        }

        /// <summary>
        /// A file backup copies a SQLite database file; a PostgreSQL database has no such file and
        /// is backed up with the database server's own tools.
        /// </summary>
        public void BackupDatabase(string backupname)
        {
            // The argument is neither checked nor used, so every call ends in this exception.
            throw new NotSupportedException("A PostgreSQL database is backed up with the database server's tools, not to a file by the server.");
        }

        /// <summary>
        /// Empty, so disposing this reader does not dispose _dataSource. Whoever created the data
        /// source keeps ownership of it. The method is virtual so that a subclass holding its own
        /// resources can release them here.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
