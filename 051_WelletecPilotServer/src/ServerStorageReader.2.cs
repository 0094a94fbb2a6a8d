/*
 * Serves every read against a SQLite database file and forwards journal queries to a separately
 * supplied reader. Each kind of query has its own ReadCommandPool, whose factory builds a selector
 * or finder over the single shared ConnectionPool. Public methods hand a lambda to the matching
 * pool and pick ReadDtoAsync, ReadStructAsync, ReadReadOnlyListAsync, ReadListAsync or ReadAsync
 * according to the shape of the result. Dispose and BackupDatabase take the same AsyncLock, so a
 * backup and a teardown cannot overlap. Dispose releases every command pool and then the
 * connection pool.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using System.Threading;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Implements both the server reader and the journal reader interfaces, but journal calls go
    /// straight to the injected journal reader instead of using a pool of its own.
    /// </summary>
    internal class ServerStorageReader : IServerStorageReader, IJournalStorageReader, IDisposable
    {
        /// <summary>
        /// One pool per query type, so requests for different data never share a command object;
        /// all pools draw connections from ConnectionPool.
        /// </summary>
        private readonly ReadCommandPool<MetadataSelector> _metadataSelector;
        /// <summary>
        /// Protected rather than private, so derived readers can issue object lookups through the
        /// same pool.
        /// </summary>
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
        // settings
        private readonly ReadCommandPool<SettingsSelector> _settingsSelector;
        private readonly ReadCommandPool<SettingsAllKeysSelector> _settingsAllKeysSelector;
        private readonly ReadCommandPool<CommonSettingsKeysSelector> _commonSettingsKeysSelector;
        // counters
        private readonly ReadCommandPool<CounterNamesSelector> _counterNamesSelector;
        private readonly ReadCommandPool<CounterSelector> _counterSelector;
        private readonly ReadCommandPool<CounterAllSelector> _counterAllSelector;
        /// <summary>
        /// Serves both the full last changeset and its id alone; see GetLastChangesetAsync and
        /// GetLastChangesetIdAsync.
        /// </summary>
        private readonly ReadCommandPool<LastChangesetSelector> _lastChangesetSelector;
        // rules
        private readonly ReadCommandPool<RulesAllSelector> _rulesSelector;
        private readonly ReadCommandPool<ChangesetDataByRuleIdSelector> _changesetByRuleSelector;
        private readonly ReadCommandPool<ChangesetDataByRuleIdWithLimitSelector> _changesetByRuleWithLimitSelector;
        // history
        private readonly ReadCommandPool<HistoryItemSelector> _historyItemSelector;
        private readonly ReadCommandPool<InheritableAccessSelector> _inheritableAccessSelector;
        // file archives
        private readonly ReadCommandPool<FAListSelector> _fasSelector;
        private readonly ReadCommandPool<FAMediatorFilesSelector> _faMediatorSelector;
        private readonly ReadCommandPool<FAMediatorAllFilesSelector> _faMediatorAllSelector;
        private readonly ReadCommandPool<FAMediatorFilesCounter> _faMediatorCounter;
        private readonly ReadCommandPool<FAMediatorFilesCounterByArchive> _faMediatorArchiveCounter;
        private readonly ReadCommandPool<FAMediatorFileSelector> _faMediatorGetFaByFile;
        // subscriptions
        private readonly ReadCommandPool<SubscriptionsSelector> _subscriptionsSelector;
        
        /// <summary>
        /// Target for GetUserActionsAsync; this class stores it but never disposes it.
        /// </summary>
        private readonly IJournalStorageReader _journalStorageReader;

        // externaltasks
        private readonly ReadCommandPool<ExternalTaskSelector> _externalTaskSelector;
        private readonly ReadCommandPool<ExternalTaskListSelector> _externalTaskListSelector;
        private readonly ReadCommandPool<ExternalTasksSelectorByGroup> _externalTasksSelectorByGroup;
        private readonly ReadCommandPool<ExternalTasksSelectorFirstWaitingByGroup> _externalTasksSelectorFirstWaitingByGroup;

        /// <summary>
        /// Opens the file through a connection pool created in read-only mode; the protected
        /// constructor lets a derived type supply a different pool.
        /// </summary>
        public ServerStorageReader(string filename, IJournalStorageReader journalStorageReader)
            : this(CreateConnectionPool(filename, readOnly: true), journalStorageReader)
        {
            
        }

        /// <summary>
        /// Declared after the constructors, but its initializer runs inside the protected
        /// constructor, so it is set whichever constructor is called.
        /// </summary>
        private readonly AsyncLock _disposeLock = new AsyncLock();

        /// <summary>
        /// ConnectionPool is assigned before any command pool is created, and every factory lambda
        /// reads the property when it runs, so each selector is built over this same pool.
        /// </summary>
        protected ServerStorageReader(IConnectionPool connectionPool, IJournalStorageReader journalStorageReader)
        {
            _journalStorageReader = journalStorageReader;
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

        /// <summary>
        /// Virtual so a derived reader can release its own resources as well; holding _disposeLock
        /// makes it wait for any BackupDatabase call that is still copying.
        /// </summary>
        public virtual void Dispose()
        {
            using (_disposeLock.Lock())
            {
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
                // Goes last, after every command pool whose selectors were built over it.
                ConnectionPool.Dispose();
            }
        }

        public IConnectionPool ConnectionPool { get; }

        /// <summary>
        /// If the read yields null, a new empty DMetadata is returned instead, so this method never
        /// returns null.
        /// </summary>
        public async Task<DMetadata> LoadMetadataAsync()
        {
            return await _metadataSelector.ReadDtoAsync(async x => await x.SelectAsync()) ?? new DMetadata();
        }

        /// <summary>
        /// No fallback here: whatever the selector produces for the id, null included, reaches the
        /// caller unchanged.
        /// </summary>
        public Task<DObject> LoadObjectAsync(Guid id)
        {
            return _objectSelector.ReadDtoAsync(x => x.SelectAsync(id));
        }

        public Task<long> GetObjectsCountAsync()
        {
            return _objectsCountSelector.ReadStructAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// The selector's result is copied into a List before the pool returns it as a read-only
        /// list.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            return await _objectsAllSelectorLimit.ReadReadOnlyListAsync(async x => (await x.SelectAsync(ids)).ToList());
        }

        /// <summary>
        /// Paged read: limit and offset go to the selector unchanged along with the token; for
        /// example limit 100, offset 200 asks for the third page of 100.
        /// </summary>
        public async Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, CancellationToken ct)
        {
            return await _objectsAllSelectorLimit.ReadReadOnlyListAsync(async x => await x.SelectAsync(limit, offset, ct));
        }

        /// <summary>
        /// Reads only the object ids, not the objects themselves.
        /// </summary>
        public async Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync()
        {
            return await _objectsAllGuidsSelector.ReadReadOnlyListAsync(async x => await x.SelectAsync());
        }


        /// <summary>
        /// Both bounds go to the selector as given; how they bound the range is decided there.
        /// </summary>
        public async Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last)
        {
            return await _changesetSelector.ReadReadOnlyListAsync(async x => await x.SelectAsync(first, last));
        }

        public Task<DChangeset> FindChangesetByIdentityAsync(Guid identity)
        {
            return _changesetFinder.ReadDtoAsync(x => x.FindAsync(identity));
        }

        /// <summary>
        /// Returns the people the selector reports as changed relative to lastKnownChange.
        /// </summary>
        public Task<IReadOnlyList<DPerson>> LoadPeopleChangedAsync(long lastKnownChange)
        {
            return _personByLastChangeSelector.ReadReadOnlyListAsync(x => x.SelectAsync(lastKnownChange));
        }

        /// <summary>
        /// Looked up by login through _personChecker; the overload below looks up by numeric id
        /// through a different pool, _personFinder, and returns the same tuple shape.
        /// </summary>
        public Task<(DPerson, string)> LoadPersonAsync(string login)
        {
            return _personChecker.ReadStructAsync(x => x.SelectAsync(login));
        }

        public Task<(DPerson, string)> LoadPersonAsync(int id)
        {
            return _personFinder.ReadStructAsync(x => x.SelectAsync(id));
        }

        public Task<DChangeset> GetLastChangesetAsync()
        {
            return _lastChangesetSelector.ReadDtoAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// Uses the same pool as GetLastChangesetAsync but asks only for the id, as a struct
        /// result.
        /// </summary>
        public Task<long> GetLastChangesetIdAsync()
        {
            return _lastChangesetSelector.ReadStructAsync(x => x.SelectIdAsync());
        }

        public Task<IReadOnlyList<DPerson>> LoadPeopleAsync()
        {
            return _personSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// Both maximum-id queries share _maxSelector and differ only in the selector method they
        /// call.
        /// </summary>
        public Task<int> GetMaxPersonIdAsync()
        {
            return _maxSelector.ReadStructAsync(x => x.GetMaxPersonIdAsync());
        }

        public Task<int> GetMaxOrganisationUnitIdAsync()
        {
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

        /// <summary>
        /// Organisation-unit counterpart of LoadPeopleChangedAsync, using its own pool.
        /// </summary>
        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsChangedAsync(long lastKnownChange)
        {
            return _organizationUnitByLastChangeSelector.ReadReadOnlyListAsync(x => x.SelectAsync(lastKnownChange));
        }

        public async Task<long> GetDatabaseVersionAsync()
        {
            return await _versionSelector.ReadStructAsync(async x => await x.GetVersionAsync());
        }

        public Task<Guid> GetDatabaseIdAsync()
        {
            // Returns the database's Guid identity as a struct, read through its own pool.
            return _databaseIdSelector.ReadStructAsync(x => x.GetIdAsync());
        }

        /// <summary>
        /// Notifications are selected per person id.
        /// </summary>
        public Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId)
        {
            return _notificationSelector.ReadReadOnlyListAsync(x => x.SelectAsync(personId));
        }

        /// <summary>
        /// Settings are read per user key; GetSettingsUserKeysAsync and
        /// GetCommonSettingsUserKeysAsync list the keys through two separate pools.
        /// </summary>
        public async Task<DSettingsCollection> GetSettingsAsync(string userKey)
        {
            return await _settingsSelector.ReadDtoAsync(x => x.SelectAsync(userKey));
        }

        public async Task<IReadOnlyList<string>> GetSettingsUserKeysAsync()
        {
            return await _settingsAllKeysSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public async Task<IReadOnlyList<string>> GetCommonSettingsUserKeysAsync()
        {
            return await _commonSettingsKeysSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public async Task<IReadOnlyList<string>> GetCounterNamesAsync()
        {
            return await _counterNamesSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// Reads one counter by name; GetCountersAsync reads all of them and GetCounterNamesAsync
        /// only their names.
        /// </summary>
        public async Task<DCounter> GetCounterAsync(string name)
        {
            return await _counterSelector.ReadDtoAsync(x => x.SelectAsync(name));
        }

        public async Task<IReadOnlyList<DCounter>> GetCountersAsync()
        {
            return await _counterAllSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        public async Task<DHistoryItem> GetHistoryItemAsync(Guid historyItemId)
        {
            return await _historyItemSelector.ReadDtoAsync(x => x.SelectAsync(historyItemId));
        }

        /// <summary>
        /// Uses ReadListAsync, and the List it gets back is returned as the read-only list type.
        /// </summary>
        public async Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId)
        {
            return await _inheritableAccessSelector.ReadListAsync(async x => await x.SelectAsync(objectId));
        }
        
        /// <summary>
        /// Issues one read per id, strictly one after another, because each read is awaited before
        /// the next begins. A repeated id is read again and overwrites its own key: ids [a, b, a]
        /// cause three reads and leave two entries. An empty sequence returns an empty dictionary.
        /// </summary>
        public async Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(IEnumerable<Guid> objIds)
        {
            var result = new Dictionary<Guid, IReadOnlyList<AccessRecord>>();
            foreach (var objId in objIds)
                result[objId] = await LoadInheritableAccessAsync(objId);
            return result;
        }

        /// <summary>
        /// Each tuple carries the archive id, its path, its last modification time in UTC and a
        /// deletion flag.
        /// </summary>
        public async Task<IReadOnlyList<(Guid id, string path, DateTime lastModifiedUtc, bool isDeleted)>> GetFileArchivesAsync()
        {
            return await _fasSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// Entries for one archive; the parameterless overload below reads every archive's entries
        /// through a separate pool.
        /// </summary>
        public async Task<IReadOnlyList<(Guid archive, Guid file, Guid entry)>> GetAllFilesArchiveEntriesAsync(Guid faId)
        {
            return await _faMediatorSelector.ReadReadOnlyListAsync(selector => selector.SelectAsync(faId));
        }

        public async Task<IReadOnlyList<(Guid archive, Guid file, Guid entry)>> GetAllFilesArchiveEntriesAsync()
        {
            return await _faMediatorAllSelector.ReadReadOnlyListAsync(selector => selector.SelectAsync());
        }

        /// <summary>
        /// Counts entries across all archives; CountFilesArchiveEntriesAsync counts those of one
        /// archive.
        /// </summary>
        public async Task<long> CountAllFilesArchiveEntriesAsync()
        {
            return await _faMediatorCounter.ReadStructAsync(x => x.CountAsync());
        }

        public async Task<long> CountFilesArchiveEntriesAsync(Guid faId)
        {
            return await _faMediatorArchiveCounter.ReadStructAsync(x => x.CountAsync(faId));
        }

        /// <summary>
        /// Maps a file id to the archive and entry that hold it, returned as a value tuple.
        /// </summary>
        public async Task<(Guid archive, Guid entry)> GetFaInfoByFileAsync(Guid fileId)
        {
            return await _faMediatorGetFaByFile.ReadStructAsync(async x => await x.SelectAsync(fileId));
        }

        /// <summary>
        /// Reads subscribers one object at a time and merges them into a set, so a person
        /// subscribed to several objects appears once: subscribers {1, 2} for A and {2, 3} for B
        /// give {1, 2, 3}. An empty id sequence yields an empty set.
        /// </summary>
        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds)
        {
            var result = new HashSet<int>();
            foreach(var objId in objIds)
            {
                var subCollection = await _subscriptionsSelector.ReadListAsync(async x => await x.SelectAsync(objId));
                result.UnionWith(subCollection);
            }

            return result;
        } 

        /// <summary>
        /// Runs synchronously under _disposeLock, so Dispose cannot tear down ConnectionPool while
        /// pages are being copied, and a backup cannot start after disposal has begun.
        /// </summary>
        public void BackupDatabase(string backupname)
        {
            using (_disposeLock.Lock())
            {
                // The destination file is opened with WAL journalling, a 4096-byte page size and a
                // cache size of 10000; SetDefaults is false.
                var builder = new SQLiteConnectionStringBuilder
                {
                    DataSource = backupname,
                    PageSize = 4096,
                    CacheSize = 10000,
                    JournalMode = SQLiteJournalModeEnum.Wal,
                    SetDefaults = false
                };
                using (var destination = new SQLiteConnection(builder.ConnectionString))
                {
                    destination.Open();
                    // Borrows a connection from the pool and copies its "main" database into the
                    // destination's "main". A negative page count copies all pages in one step,
                    // and a null callback means no progress reports.
                    ConnectionPool.UseConnection(connection => connection.BackupDatabase(destination, destName: "main", sourceName: "main", nPage: -1, gotCallback: null, nRetryMS: -1));
                    // Closed explicitly inside the using block, before the backup method returns
                    // and releases the lock.
                    destination.Close();
                }
            }
        }

        /// <summary>
        /// External-task reads each use a pool of their own, like the other queries.
        /// </summary>
        public Task<DExternalTask> GetExternalTaskAsync(Guid id)
        {
            return _externalTaskSelector.ReadDtoAsync(x => x.SelectAsync(id));
        }

        /// <summary>
        /// Every filter and the paging values go to the selector as given; initiatorId may be null.
        /// </summary>
        public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            return _externalTaskListSelector.ReadListAsync(x => x.SelectAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset));
        }
        
        /// <summary>
        /// The selector takes the group id before the state, which is the reverse of this method's
        /// parameter order.
        /// </summary>
        public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
        {
            return _externalTasksSelectorByGroup.ReadListAsync(x => x.SelectByGroupAndStateAsync(guid, state));
        }

        /// <summary>
        /// Uses the pool's ReadAsync rather than ReadDtoAsync, and passes only the group id.
        /// </summary>
        public Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid guid)
        {
            return _externalTasksSelectorFirstWaitingByGroup.ReadAsync(x => x.SelectFirstWaitingByGroupAsync(guid));
        }

        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule)
        {
            return _changesetByRuleSelector.ReadReadOnlyListAsync(x => x.SelectAsync(rule));
        }

        /// <summary>
        /// The limited variant uses a different pool from the unlimited overload above;
        /// changesetsLimit is passed through unchanged.
        /// </summary>
        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule, int changesetsLimit)
        {
            return _changesetByRuleWithLimitSelector.ReadReadOnlyListAsync(x => x.SelectAsync(rule, changesetsLimit));
        }

        public Task<IReadOnlyList<DRule>> GetRulesAsync()
        {
            return _rulesSelector.ReadReadOnlyListAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// Pure forwarding: no pool and no lock are involved, and all arguments reach the journal
        /// reader exactly as received.
        /// </summary>
        public Task<List<DUserAction>> GetUserActionsAsync(int? personId, EventKind[] eventKinds, DateTime? startDate,
            DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            return _journalStorageReader.GetUserActionsAsync(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds);
        }

        /// <summary>
        /// Each connection the pool asks for comes from a new DatabaseConnector that opens the same
        /// file with the given readOnly flag; the public constructor always passes true.
        /// </summary>
        private static IConnectionPool CreateConnectionPool(string filename, bool readOnly)
        {
            return new ConnectionPool(() =>
            {
                var connector = new DatabaseConnector();
                return connector.Connect(filename, readOnly);
            });
        }
    }
}
