/*
 * Serves the server's database reads against a SQLite store. Each public query method picks one
 * ReadCommandPool of a query-specific selector and passes it a lambda that runs one query, getting
 * back a single object, a struct or tuple, or a list. Every selector is created through a factory
 * lambda over one shared IConnectionPool, which the public constructor builds for a file with
 * readOnly set. User-action journal queries are not run here but forwarded to a separate
 * IJournalStorageReader. A lock shared by Dispose and BackupDatabase keeps a backup and teardown
 * from overlapping, and Dispose releases the command pools before the connection pool they were
 * built over.
 */
namespace Welletec.Pilot.Server
{
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Core;
    using System;
    using System.Collections.Generic;
    using Common.Utils;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DChangeset = Welletec.Pilot.DataClasses.DChangeset;

    /// <summary>
    /// Serves both the server reader and the journal reader interfaces: journal calls are
    /// forwarded, and all other reads go through the command pools below. Dispose is virtual and
    /// _objectSelector is protected, so a derived type can extend teardown and reuse the object
    /// query.
    /// </summary>
    internal class ServerStorageReader : IServerStorageReader, IJournalStorageReader, IDisposable
    {
        /// <summary>
        /// One ReadCommandPool per query kind, each built in the constructor with a factory that
        /// creates its selector over ConnectionPool and released in Dispose. Adding a query means
        /// adding a field here, a line in the constructor and a line in Dispose, or the pool is
        /// never released.
        /// </summary>
        private readonly ReadCommandPool<MetadataSelector> _metadataSelector;
        protected readonly ReadCommandPool<ObjectSelector> _objectSelector;
        private readonly ReadCommandPool<ObjectsCountSelector> _objectsCountSelector;
        private readonly ReadCommandPool<ObjectsAllGuidsSelector> _objectsAllGuidsSelector;
        private readonly ReadCommandPool<ChangesetSelector> _changesetSelector;
        private readonly ReadCommandPool<ChangesetFinder> _changesetFinder;
        private readonly ReadCommandPool<PersonChecker> _personChecker;
        private readonly ReadCommandPool<PersonSelector> _personSelector;
        private readonly ReadCommandPool<PersonByLastChangeSelector> _personByLastChangeSelector;
        private readonly ReadCommandPool<PersonFinder> _personFinder;
        private readonly ReadCommandPool<OrganizationUnitFinder> _organizationUnitFinder;
        private readonly ReadCommandPool<OrganizationUnitSelector> _organizationUnitSelector;
        private readonly ReadCommandPool<OrganizationUnitByLastChangeSelector> _organizationUnitByLastChangeSelector;
        private readonly ReadCommandPool<MaxSelector> _maxSelector;
        private readonly ReadCommandPool<DatabaseVersionSelector> _versionSelector;
        private readonly ReadCommandPool<DatabaseIdSelector> _databaseIdSelector;
        private readonly ReadCommandPool<ObjectsAllSelectorLimit> _objectsAllSelectorLimit;
        private readonly ReadCommandPool<NotificationSelector> _notificationSelector;
        private readonly ReadCommandPool<SettingsSelector> _settingsSelector;
        private readonly ReadCommandPool<SettingsAllKeysSelector> _settingsAllKeysSelector;
        private readonly ReadCommandPool<CommonSettingsKeysSelector> _commonSettingsKeysSelector;
        private readonly ReadCommandPool<CounterNamesSelector> _counterNamesSelector;
        private readonly ReadCommandPool<CounterSelector> _counterSelector;
        private readonly ReadCommandPool<CounterAllSelector> _counterAllSelector;
        private readonly ReadCommandPool<LastChangesetSelector> _lastChangesetSelector;
        private readonly ReadCommandPool<RulesAllSelector> _rulesSelector;
        private readonly ReadCommandPool<ChangesetDataByRuleIdSelector> _changesetByRuleSelector;
        private readonly ReadCommandPool<ChangesetDataByRuleIdWithLimitSelector> _changesetByRuleWithLimitSelector;
        private readonly ReadCommandPool<HistoryItemSelector> _historyItemSelector;
        private readonly ReadCommandPool<InheritableAccessSelector> _inheritableAccessSelector;
        private readonly ReadCommandPool<FAListSelector> _fasSelector;
        private readonly ReadCommandPool<FAMediatorFilesSelector> _faMediatorSelector;
        private readonly ReadCommandPool<FAMediatorAllFilesSelector> _faMediatorAllSelector;
        private readonly ReadCommandPool<FAMediatorFilesCounter> _faMediatorCounter;
        private readonly ReadCommandPool<FAMediatorFilesCounterByArchive> _faMediatorArchiveCounter;
        private readonly ReadCommandPool<FAMediatorFileSelector> _faMediatorGetFaByFile;
        private readonly ReadCommandPool<SubscriptionsSelector> _subscriptionsSelector;
        /// <summary>
        /// Used only to forward GetUserActionsAsync; Dispose does not touch it, so its lifetime is
        /// managed by whoever passed it in.
        /// </summary>
        private readonly IJournalStorageReader _journalStorageReader;
        private readonly ReadCommandPool<ExternalTaskSelector> _externalTaskSelector;
        private readonly ReadCommandPool<ExternalTaskListSelector> _externalTaskListSelector;
        private readonly ReadCommandPool<ExternalTasksSelectorByGroup> _externalTasksSelectorByGroup;
        private readonly ReadCommandPool<ExternalTasksSelectorFirstWaitingByGroup> _externalTasksSelectorFirstWaitingByGroup;

        /// <summary>
        /// Builds the connection pool from the file name with readOnly: true, so a reader created
        /// this way opens its connections in that mode.
        /// </summary>
        public ServerStorageReader(string filename, IJournalStorageReader journalStorageReader) 
            : this(CreateConnectionPool(filename, readOnly: true), journalStorageReader) { }

        /// <summary>
        /// Held by Dispose and BackupDatabase for their whole run, so a backup cannot start while
        /// the pools are being disposed, and Dispose waits for a running backup to finish. Ordinary
        /// query methods do not take it.
        /// </summary>
        private readonly AsyncLock _disposeLock = new AsyncLock();

        /// <summary>
        /// Lets a derived type supply its own connection pool instead of one built from a file
        /// name.
        /// </summary>
        protected ServerStorageReader(IConnectionPool connectionPool, IJournalStorageReader journalStorageReader)
        {
            _journalStorageReader = journalStorageReader;
            // ConnectionPool must be set before the command pools are built, because each factory
            // lambda reads this property whenever it creates a selector.
            ConnectionPool = connectionPool;
            _metadataSelector = new ReadCommandPool<MetadataSelector>(() => new MetadataSelector(ConnectionPool));
            _objectSelector = new ReadCommandPool<ObjectSelector>(() => new ObjectSelector(ConnectionPool));
            _objectsCountSelector = new ReadCommandPool<ObjectsCountSelector>(() => new ObjectsCountSelector(ConnectionPool));
            _objectsAllGuidsSelector = new ReadCommandPool<ObjectsAllGuidsSelector>(() => new ObjectsAllGuidsSelector(ConnectionPool));
            _changesetSelector = new ReadCommandPool<ChangesetSelector>(() => new ChangesetSelector(ConnectionPool));
            _changesetFinder = new ReadCommandPool<ChangesetFinder>(() => new ChangesetFinder(ConnectionPool));
            _personChecker = new ReadCommandPool<PersonChecker>(() => new PersonChecker(ConnectionPool));
            _personSelector = new ReadCommandPool<PersonSelector>(() => new PersonSelector(ConnectionPool));
            _personByLastChangeSelector = new ReadCommandPool<PersonByLastChangeSelector>(() => new PersonByLastChangeSelector(ConnectionPool));
            _personFinder = new ReadCommandPool<PersonFinder>(() => new PersonFinder(ConnectionPool));
            _organizationUnitFinder = new ReadCommandPool<OrganizationUnitFinder>(() => new OrganizationUnitFinder(ConnectionPool));
            _organizationUnitSelector = new ReadCommandPool<OrganizationUnitSelector>(() => new OrganizationUnitSelector(ConnectionPool));
            _organizationUnitByLastChangeSelector = new ReadCommandPool<OrganizationUnitByLastChangeSelector>(() => new OrganizationUnitByLastChangeSelector(ConnectionPool));
            _maxSelector = new ReadCommandPool<MaxSelector>(() => new MaxSelector(ConnectionPool));
            _versionSelector = new ReadCommandPool<DatabaseVersionSelector>(() => new DatabaseVersionSelector(ConnectionPool));
            _databaseIdSelector = new ReadCommandPool<DatabaseIdSelector>(() => new DatabaseIdSelector(ConnectionPool));
            _objectsAllSelectorLimit = new ReadCommandPool<ObjectsAllSelectorLimit>(() => new ObjectsAllSelectorLimit(ConnectionPool));
            _notificationSelector = new ReadCommandPool<NotificationSelector>(() => new NotificationSelector(ConnectionPool));
            _settingsSelector = new ReadCommandPool<SettingsSelector>(() => new SettingsSelector(ConnectionPool));
            _settingsAllKeysSelector = new ReadCommandPool<SettingsAllKeysSelector>(() => new SettingsAllKeysSelector(ConnectionPool));
            _commonSettingsKeysSelector = new ReadCommandPool<CommonSettingsKeysSelector>(() => new CommonSettingsKeysSelector(ConnectionPool));
            _counterNamesSelector = new ReadCommandPool<CounterNamesSelector>(() => new CounterNamesSelector(ConnectionPool));
            _counterSelector = new ReadCommandPool<CounterSelector>(() => new CounterSelector(ConnectionPool));
            _counterAllSelector = new ReadCommandPool<CounterAllSelector>(() => new CounterAllSelector(ConnectionPool));
            _lastChangesetSelector = new ReadCommandPool<LastChangesetSelector>(() => new LastChangesetSelector(ConnectionPool));
            _rulesSelector = new ReadCommandPool<RulesAllSelector>(() => new RulesAllSelector(ConnectionPool));
            _changesetByRuleSelector = new ReadCommandPool<ChangesetDataByRuleIdSelector>(() => new ChangesetDataByRuleIdSelector(ConnectionPool));
            _changesetByRuleWithLimitSelector = new ReadCommandPool<ChangesetDataByRuleIdWithLimitSelector>(() => new ChangesetDataByRuleIdWithLimitSelector(ConnectionPool));
            _historyItemSelector = new ReadCommandPool<HistoryItemSelector>(() => new HistoryItemSelector(ConnectionPool));
            _inheritableAccessSelector = new ReadCommandPool<InheritableAccessSelector>(() => new InheritableAccessSelector(ConnectionPool));
            _fasSelector = new ReadCommandPool<FAListSelector>(() => new FAListSelector(ConnectionPool));
            _faMediatorSelector = new ReadCommandPool<FAMediatorFilesSelector>(() => new FAMediatorFilesSelector(ConnectionPool));
            _faMediatorAllSelector = new ReadCommandPool<FAMediatorAllFilesSelector>(() => new FAMediatorAllFilesSelector(ConnectionPool));
            _faMediatorCounter = new ReadCommandPool<FAMediatorFilesCounter>(() => new FAMediatorFilesCounter(ConnectionPool));
            _faMediatorArchiveCounter = new ReadCommandPool<FAMediatorFilesCounterByArchive>(() => new FAMediatorFilesCounterByArchive(ConnectionPool));
            _faMediatorGetFaByFile = new ReadCommandPool<FAMediatorFileSelector>(() => new FAMediatorFileSelector(ConnectionPool));
            _subscriptionsSelector = new ReadCommandPool<SubscriptionsSelector>(() => new SubscriptionsSelector(ConnectionPool));
            _externalTaskSelector = new ReadCommandPool<ExternalTaskSelector>(() => new ExternalTaskSelector(ConnectionPool));
            _externalTaskListSelector = new ReadCommandPool<ExternalTaskListSelector>(() => new ExternalTaskListSelector(ConnectionPool));
            _externalTasksSelectorByGroup = new ReadCommandPool<ExternalTasksSelectorByGroup>(() => new ExternalTasksSelectorByGroup(ConnectionPool));
            _externalTasksSelectorFirstWaitingByGroup = new ReadCommandPool<ExternalTasksSelectorFirstWaitingByGroup>(() => new ExternalTasksSelectorFirstWaitingByGroup(ConnectionPool));
        }

        public virtual void Dispose()
        {
            // Taken synchronously and without cancellation, so Dispose blocks until any
            // BackupDatabase holding the lock returns.
            using var _ = _disposeLock.Lock(CancellationToken.None);

            _metadataSelector.Dispose();
            _objectSelector.Dispose();
            _objectsCountSelector.Dispose();
            _objectsAllGuidsSelector.Dispose();
            _changesetSelector.Dispose();
            _changesetFinder.Dispose();
            _personChecker.Dispose();
            _personSelector.Dispose();
            _personByLastChangeSelector.Dispose();
            _personFinder.Dispose();
            _organizationUnitFinder.Dispose();
            _organizationUnitSelector.Dispose();
            _organizationUnitByLastChangeSelector.Dispose();
            _maxSelector.Dispose();
            _versionSelector.Dispose();
            _databaseIdSelector.Dispose();
            _objectsAllSelectorLimit.Dispose();
            _notificationSelector.Dispose();
            _settingsSelector.Dispose();
            _settingsAllKeysSelector.Dispose();
            _commonSettingsKeysSelector.Dispose();
            _counterNamesSelector.Dispose();
            _counterSelector.Dispose();
            _counterAllSelector.Dispose();
            _lastChangesetSelector.Dispose();
            _rulesSelector.Dispose();
            _changesetByRuleSelector.Dispose();
            _changesetByRuleWithLimitSelector.Dispose();
            _historyItemSelector.Dispose();
            _fasSelector.Dispose();
            _faMediatorSelector.Dispose();
            _faMediatorAllSelector.Dispose();
            _faMediatorCounter.Dispose();
            _faMediatorArchiveCounter.Dispose();
            _faMediatorGetFaByFile.Dispose();
            _subscriptionsSelector.Dispose();
            _inheritableAccessSelector.Dispose();
            _externalTaskSelector.Dispose();
            _externalTaskListSelector.Dispose();
            _externalTasksSelectorByGroup.Dispose();
            _externalTasksSelectorFirstWaitingByGroup.Dispose();

            // Disposed last, after every command pool, so the pool that the selectors were created
            // over is still there while they are torn down.
            ConnectionPool.Dispose();
        }

        /// <summary>
        /// Set only in the constructor; shared by every selector factory and by BackupDatabase.
        /// </summary>
        public IConnectionPool ConnectionPool { get; }

        public async Task<DMetadata> LoadMetadataAsync()
        {
            // A null result from the selector is replaced with an empty DMetadata, so this method
            // does not return null, unlike the other single-object reads, which pass the
            // selector's result through unchanged.
            return await _metadataSelector.ReadDtoAsync<DMetadata>(async x => await x.SelectAsync()) ?? new DMetadata();
        }

        public Task<DObject> LoadObjectAsync(Guid id)
        {
            // Reads one object by its id through _objectSelector; the list overloads below use a
            // different selector.
            return _objectSelector.ReadDtoAsync<DObject>(x => x.SelectAsync(id));
        }

        public Task<long> GetObjectsCountAsync()
        {
            return _objectsCountSelector.ReadStructAsync(x => x.SelectAsync());
        }

        public Task<IReadOnlyList<DObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            // Fetches the objects for a given id list through the same selector as the paged
            // overload, and materializes the result into a List before it becomes the returned
            // read-only list.
            return _objectsAllSelectorLimit.ReadReadOnlyListAsync<DObject>(async x => (await x.SelectAsync(ids)).ToList());
        }

        public Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, CancellationToken ct)
        {
            // Pages through all objects: with limit 100, offsets 0, 100 and 200 ask for three
            // consecutive slices of 100. The token goes to the selector, so a long page read can
            // be cancelled.
            return _objectsAllSelectorLimit.ReadReadOnlyListAsync(async x => await x.SelectAsync(limit, offset, ct));
        }

        public Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync()
        {
            return _objectsAllGuidsSelector.ReadReadOnlyListAsync(async x => await x.SelectAsync());
        }

        public Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last)
        {
            // Passes the first and last changeset ids to the selector unchanged, which reads that
            // range.
            return _changesetSelector.ReadReadOnlyListAsync(async x => await x.SelectAsync(first, last));
        }

        public Task<DChangeset> FindChangesetByIdentityAsync(Guid identity)
        {
            return _changesetFinder.ReadDtoAsync(x => x.FindAsync(identity));
        }

        public Task<IReadOnlyList<DPerson>> LoadPeopleChangedAsync(long lastKnownChange)
        {
            // Returns people according to lastKnownChange, so a caller can pass the last change it
            // has seen and get only people changed after it.
            return _personByLastChangeSelector.ReadReadOnlyListAsync(x => x.SelectAsync(lastKnownChange));
        }

        public Task<(DPerson person, string passwordHash)> LoadPersonAsync(string login)
        {
            // Looks up by login through the checker and returns the person together with its
            // stored password hash as one tuple.
            return _personChecker.ReadStructAsync(x => x.SelectAsync(login));
        }

        public Task<(DPerson person, string passwordHash)> LoadPersonAsync(int id)
        {
            // Same tuple shape as the login overload, but looked up by numeric id through the
            // finder.
            return _personFinder.ReadStructAsync(x => x.SelectAsync(id));
        }

        public Task<DChangeset> GetLastChangesetAsync()
        {
            // Shares _lastChangesetSelector with GetLastChangesetIdAsync; this one returns the
            // whole changeset, that one only its id.
            return _lastChangesetSelector.ReadDtoAsync(x => x.SelectAsync());
        }
        public Task<long> GetLastChangesetIdAsync()
        {
            // Reads just the id of the last changeset, with no DChangeset built.
            return _lastChangesetSelector.ReadStructAsync(x => x.SelectIdAsync());
        }

        public Task<IReadOnlyList<DPerson>> LoadPeopleAsync()
        {
            return _personSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<int> GetMaxPersonIdAsync()
        {
            // Uses _maxSelector, also used for the largest organisation unit id below.
            return _maxSelector.ReadStructAsync(x => x.GetMaxPersonIdAsync());
        }

        public Task<int> GetMaxOrganisationUnitIdAsync()
        {
            // Same pool as GetMaxPersonIdAsync, but a different selector method.
            return _maxSelector.ReadStructAsync(x => x.GetMaxOrganisationUnitIdAsync());
        }

        public Task<DOrganisationUnit> GetOrganisationUnitAsync(int id)
        {
            return _organizationUnitFinder.ReadDtoAsync(x => x.FindAsync(id));
        }

        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            return _organizationUnitSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsChangedAsync(long lastKnownChange)
        {
            // Like LoadPeopleChangedAsync, filters by the last change the caller already knows.
            return _organizationUnitByLastChangeSelector.ReadReadOnlyListAsync(x => x.SelectAsync(lastKnownChange));
        }

        public Task<long> GetDatabaseVersionAsync()
        {
            // Returns the stored database version as a long.
            return _versionSelector.ReadStructAsync(x => x.GetVersionAsync());
        }

        public Task<Guid> GetDatabaseIdAsync()
        {
            return _databaseIdSelector.ReadStructAsync(x => x.GetIdAsync());
        }

        public Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId)
        {
            // Returns the notifications for one person id.
            return _notificationSelector.ReadReadOnlyListAsync(x => x.SelectAsync(personId));
        }

        public Task<DSettingsCollection> GetSettingsAsync(string userKey)
        {
            // Looks up the settings collection for one user key; the key list methods below return
            // the keys that can be passed here.
            return _settingsSelector.ReadDtoAsync(x => x.SelectAsync(userKey));
        }

        public Task<IReadOnlyList<string>> GetSettingsUserKeysAsync()
        {
            return _settingsAllKeysSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<IReadOnlyList<string>> GetCommonSettingsUserKeysAsync()
        {
            // A separate selector from GetSettingsUserKeysAsync, returning the keys for common
            // settings.
            return _commonSettingsKeysSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<IReadOnlyList<string>> GetCounterNamesAsync()
        {
            return _counterNamesSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<DCounter> GetCounterAsync(string name)
        {
            // Reads one counter by name; the names come from GetCounterNamesAsync.
            return _counterSelector.ReadDtoAsync(x => x.SelectAsync(name));
        }

        public Task<IReadOnlyList<DCounter>> GetCountersAsync()
        {
            return _counterAllSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<DHistoryItem> GetHistoryItemAsync(Guid historyItemId)
        {
            return _historyItemSelector.ReadDtoAsync(x => x.SelectAsync(historyItemId));
        }

        public async Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId)
        {
            // Uses ReadListAsync and returns the list as an IReadOnlyList; the batch overload
            // below calls this once per object.
            return await _inheritableAccessSelector.ReadListAsync(async x => await x.SelectAsync(objectId));
        }

        public async Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(IEnumerable<Guid> objIds)
        {
            // Queries run one after another, each awaited before the next, so n ids cost n round
            // trips. An empty sequence gives an empty dictionary, and a repeated id just
            // overwrites its own entry.
            var result = new Dictionary<Guid, IReadOnlyList<AccessRecord>>();
            foreach (var objId in objIds)
            {
                // The indexer, unlike Add, does not throw when the same id appears twice in
                // objIds.
                result[objId] = await LoadInheritableAccessAsync(objId);
            }
            return result;
        }

        public Task<IReadOnlyList<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>> GetFileArchivesAsync()
        {
            // Lists every file archive as a tuple of id, name, creation date and writability flag.
            return _fasSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync(Guid faId)
        {
            // Returns the file entries of one archive; the overload without faId returns the
            // entries of all archives.
            return _faMediatorSelector.ReadReadOnlyListAsync(selector => selector.SelectAsync(faId));
        }

        public Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync()
        {
            return _faMediatorAllSelector.ReadReadOnlyListAsync(selector => selector.SelectAsync());
        }

        public Task<long> CountAllFilesArchiveEntriesAsync()
        {
            // Counts the entries of all archives, the counter to CountFilesArchiveEntriesAsync,
            // which counts one archive.
            return _faMediatorCounter.ReadStructAsync(x => x.CountAsync());
        }

        public Task<long> CountFilesArchiveEntriesAsync(Guid faId)
        {
            return _faMediatorArchiveCounter.ReadStructAsync(x => x.CountAsync(faId));
        }

        public Task<(Guid ObjectId, Guid FaId)> GetFaInfoByFileAsync(Guid fileId)
        {
            // Maps a file id to its owning object and archive ids in one tuple.
            return _faMediatorGetFaByFile.ReadStructAsync(async x => await x.SelectAsync(fileId));
        }

        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds)
        {
            // A HashSet merges subscribers shared by several objects: subscriptions {1, 2} for one
            // object and {2, 3} for another give {1, 2, 3}. The order of the result is not
            // defined, and an empty objIds gives an empty set.
            var result = new HashSet<int>();
            foreach (var objId in objIds)
            {
                // One query per object id, awaited one after another.
                var objSubscriptions = await _subscriptionsSelector.ReadListAsync(async x => await x.SelectAsync(objId));
                result.UnionWith(objSubscriptions);
            }

            return result;
        }

        public void BackupDatabase(string backupname)
        {
            // Holds the dispose lock for the whole copy, so Dispose cannot release the connection
            // pool while a source connection is in use here.
            using var _ = _disposeLock.Lock(CancellationToken.None);

            // Settings for the destination file only; it is opened in WAL journal mode with its
            // own page and cache size, separate from the pool's connections.
            SQLiteConnectionStringBuilder conString = new SQLiteConnectionStringBuilder
            {
                DataSource = backupname,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SetDefaults = false
            };

            using (var destination = new SQLiteConnection(conString.ConnectionString))
            {
                destination.Open();
                // Runs the SQLite online backup from a pooled connection's main database into the
                // destination's main database. Passing -1 as the page count copies all pages in
                // one step, with no progress callback.
                ConnectionPool.UseConnection(connection => connection.BackupDatabase(destination, "main", "main", -1, null, -1));
                // Closes explicitly after the backup; the using block still disposes the
                // connection if the backup throws.
                destination.Close();
            }
        }

        public Task<DExternalTask> GetExternalTaskAsync(Guid id)
        {
            // Reads one external task by id.
            return _externalTaskSelector.ReadDtoAsync(x => x.SelectAsync(id));
        }

        public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            // Filters external tasks by type, optional initiator and creation date range, then
            // pages with limit and offset. Unlike most reads here, it returns a mutable List.
            return _externalTaskListSelector.ReadListAsync(x => x.SelectAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset));
        }

        public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
        {
            // The selector method takes the group id first and the state second, the reverse of
            // this method's parameter order.
            return _externalTasksSelectorByGroup.ReadListAsync(x => x.SelectByGroupAndStateAsync(guid, state));
        }
        public Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid guid)
        {
            // Uses the pool's ReadAsync, not the Dto, struct or list helpers, and returns the
            // first waiting task of the group.
            return _externalTasksSelectorFirstWaitingByGroup.ReadAsync(x => x.SelectFirstWaitingByGroupAsync(guid));
        }

        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule)
        {
            // Returns all changeset data for a rule; the overload below caps the count.
            return _changesetByRuleSelector.ReadReadOnlyListAsync(x => x.SelectAsync(rule));
        }

        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule, int changesetsLimit)
        {
            // Same rule lookup, with changesetsLimit passed to a separate selector that limits how
            // many changesets come back.
            return _changesetByRuleWithLimitSelector.ReadReadOnlyListAsync(x => x.SelectAsync(rule, changesetsLimit));
        }

        public Task<IReadOnlyList<DRule>> GetRulesAsync()
        {
            // Lists all rules; their ids are what GetChangesetsByRuleAsync takes.
            return _rulesSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public Task<List<DUserAction>> GetUserActionsAsync(int? personId, EventKind[] eventKinds, DateTime? startDate, DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            // Passed straight to the journal reader, with no command pool or connection from this
            // class involved.
            return _journalStorageReader.GetUserActionsAsync(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds);
        }

        private static IConnectionPool CreateConnectionPool(string filename, bool readOnly)
        {
            // The pool calls this factory whenever it needs a connection, so each new connection
            // opens the same file with the same readOnly flag through DatabaseConnector.
            return new ConnectionPool(() => new DatabaseConnector().Connect(filename, readOnly));
        }
    }
}
