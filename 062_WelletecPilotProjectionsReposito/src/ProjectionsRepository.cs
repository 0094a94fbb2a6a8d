/*
 * Keeps an in-memory, thread-shared view of server data: object projections, people, organisation
 * units, metadata, settings and chat traffic. Callers ask for data through public methods, which
 * hand requests to the data or messages provider. The providers answer later through the listener
 * callbacks (Update…, Notify…, …Completed, …Error), which fill the caches and notify subscribers.
 * Requests that need an answer are matched to their reply by a generated request id. Applied
 * changes are overlaid on the stored objects until the provider confirms or rejects them, and can
 * be batched into a transaction that a timer commits. The repository reports itself initialized
 * only after six separate callbacks have each delivered their part.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository.Data;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CachedMetadata = Welletec.Pilot.ProjectionsRepository.Data.CachedMetadata;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ProjectionsRepository : IProjectionsRepository, IStateDataLoader, IDataProviderListener, IMessagesProviderListener, IVDriveProjectionsRepository, IDisposable
    {
        /// <summary>
        /// Serves both as the timer period and as the quiet time a batched transaction needs before
        /// it is committed. If the last batched apply is at 10.000 s, a tick at 10.150 s waits and
        /// a tick at 10.350 s commits, so a commit can come up to about two periods after the last
        /// apply.
        /// </summary>
        static readonly TimeSpan CommitTransactionTimeout = TimeSpan.FromMilliseconds(200);

        private readonly IDataProvider _dataProvider;
        private readonly IContextThreadDispatcher _uiDispatcher;
        /// <summary>
        /// Backs the Initialized event, raised once through the UI dispatcher from
        /// UpdateIsInitialized and cleared in Dispose.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _initializedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();
        /// <summary>
        /// People keyed by person id, filled by UpdatePeople; GetPerson turns a missing id into
        /// DPerson.Null rather than null.
        /// </summary>
        private readonly ConcurrentDictionary<int, INPerson> _persons = new ConcurrentDictionary<int, INPerson>();
        /// <summary>
        /// Rebuilt from the current organisation units and people after every people,
        /// current-person or organisation-unit update.
        /// </summary>
        private readonly IPeopleByPositionsCache _peopleByPositionsCache = new PeopleByPositionsCache();
        private readonly ConcurrentDictionary<int, INOrganisationUnit> _organisationUnits = new ConcurrentDictionary<int, INOrganisationUnit>();
        /// <summary>
        /// Object subscriptions keyed by object id; notified with NotificationType.Object when data
        /// changes and NotificationType.SyncState when only the sync state changes.
        /// </summary>
        private readonly PersonNotifierRegistry _objectsPersonNotifierRegistry = new PersonNotifierRegistry();
        private readonly PSettings _settings = new PSettings();

        private readonly PersonNotifierRegistry<INMetadata> _metadataPersonNotifierRegistry = new PersonNotifierRegistry<INMetadata>();
        private readonly PersonNotifierRegistry<INPerson> _personPersonNotifierRegistry = new PersonNotifierRegistry<INPerson>();
        private readonly PersonNotifierRegistry<INOrganisationUnit> _orgUnitPersonNotifierRegistry = new PersonNotifierRegistry<INOrganisationUnit>();
        /// <summary>
        /// Notifications that arrive before initialization are not sent here but held in
        /// _notifications and delivered in one batch by UpdateIsInitialized.
        /// </summary>
        private readonly DeferredNotifier<INNotification> _notificationsNotifier = new DeferredNotifier<INNotification>();
        private readonly PersonNotifierRegistry<NRestored> _restorerPersonNotifierRegistry = new PersonNotifierRegistry<NRestored>();
        private readonly PersonNotifierRegistry<INSettings> _settingsPersonNotifierRegistry = new PersonNotifierRegistry<INSettings>();

        private readonly PersonNotifierRegistry<INChatInfo> _chatsPersonNotifierRegistry = new PersonNotifierRegistry<INChatInfo>();

        /// <summary>
        /// Per-chat notifiers: messages and members are routed to subscribers by their ChatId.
        /// </summary>
        private readonly NotifierResultEx<INMessage> _messagesNotifier = new NotifierResultEx<INMessage>();

        private readonly NotifierResultEx<INChatMember> _chatMembersNotifier = new NotifierResultEx<INChatMember>();

        private readonly NotifierEx<INChatRelation> _attachmentsNotifier = new NotifierEx<INChatRelation>();

        private readonly PersonNotifierRegistry<INMessage> _messagesBroadcastPersonNotifierRegistry = new PersonNotifierRegistry<INMessage>();

        private readonly NotifierEx<TypingMessageInfo> _typingNotifier = new NotifierEx<TypingMessageInfo>();

        private readonly PersonNotifierRegistry<PersonOnlineStateInfo> _personOnlineStatePersonNotifierRegistry = new PersonNotifierRegistry<PersonOnlineStateInfo>();

        /// <summary>
        /// Read-history updates are routed by annotation id.
        /// </summary>
        private readonly AnnotationReadHistoryNotifier<Guid> _readHistoryNotifier = new AnnotationReadHistoryNotifier<Guid>();

        /// <summary>
        /// Search result keepers keyed by search definition id; results for an id with no keeper
        /// are dropped.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ISearchResultsKeeper> _keepers = new ConcurrentDictionary<Guid, ISearchResultsKeeper>();
        /// <summary>
        /// Used as a concurrent set; the byte value has no meaning. Holds notifications only while
        /// the repository is not yet initialized.
        /// </summary>
        private readonly ConcurrentDictionary<INNotification, byte> _notifications = new ConcurrentDictionary<INNotification, byte>();

        /// <summary>
        /// One projection per object id, created on first request and updated in place by Init, so
        /// a caller holding a projection sees later updates. Entries are removed only by Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, PObject> _projections = new ConcurrentDictionary<Guid, PObject>();

        /// <summary>
        /// Changesets applied locally but not yet confirmed or rejected by the data provider; their
        /// effect is overlaid on stored objects in GetObjectWithLocalChanges.
        /// </summary>
        private readonly ProjectionsRepositoryLocalChanges _localChanges = new ProjectionsRepositoryLocalChanges();
        /// <summary>
        /// Pending requests keyed by the generated request id; UpdateCleanableFileIds removes the
        /// entry when the reply arrives.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ICleanableFileIdsListener> _cleanableFileIdsListeners = new ConcurrentDictionary<Guid, ICleanableFileIdsListener>();
        /// <summary>
        /// Used as a concurrent set of pending history requests; the byte value has no meaning.
        /// </summary>
        private readonly ConcurrentDictionary<HistoryItemTask, byte> _historyItemTasks = new ConcurrentDictionary<HistoryItemTask, byte>();
        /// <summary>
        /// Pending server commands keyed by request id; an entry is removed by the first result or
        /// error callback carrying that id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<PServerCommandRequestResult>> _serverCommands = new ConcurrentDictionary<Guid, TaskCompletionSource<PServerCommandRequestResult>>();
        /// <summary>
        /// Holds the open batched changeset (null when no batch is open) and the time of the last
        /// batched apply. It is replaced as a whole instead of mutated, so the timer thread reading
        /// it without the lock sees one consistent pair.
        /// </summary>
        private TransactionContainer _transactionContainer = TransactionContainer.Empty;
        /// <summary>
        /// Listeners for custom notifications, grouped by notification name.
        /// </summary>
        private readonly MultiValueWeakDictionary<string, object> _customNotificationListeners = new MultiValueWeakDictionary<string, object>();

        /// <summary>
        /// Serializes Apply and EndApplyChangesTransaction so changes are not added to a batch
        /// while that batch is being committed.
        /// </summary>
        private readonly object _transactionChangesetLock = new object();

        /// <summary>
        /// Guards the six initialization flags, the switch of IsInitialized to true, and the
        /// _isDisposed flag.
        /// </summary>
        private readonly object _initializationLock = new object();
        /// <summary>
        /// Each of the six flags from here down is set once, by its own callback, and checked
        /// together in UpdateIsInitialized.
        /// </summary>
        private bool _isMetadataInitialized;
        /// <summary>
        /// Immutable snapshot of the metadata; UpdateMetadata swaps the reference, so lookups
        /// always run against one complete snapshot.
        /// </summary>
        private CachedMetadata _cachedMetadata;

        private bool _isPersonsInitialized;
        
        private bool _isOrganizationUnitsInitialized;

        private readonly ISyncStateProvider _syncStateProvider;

        private readonly IMessagesProvider _messagesProvider;

        private readonly IChangeProcessor _changeProcessor;
        private readonly ISubscriptionManager _subscriptionManager;

        private bool _isPersonInitialized;
        private INPerson _person;

        private bool _isSettingsInitialized;

        private IGeometrySearchListener _geometrySearchListener;

        private bool _isDatabaseIdInitialized;
        /// <summary>
        /// Stays Guid.Empty until UpdateDatabaseInfo runs.
        /// </summary>
        private Guid _databaseId;
        
        public bool IsInitialized { get; private set; }

        private bool _isDisposed;
        private readonly FastSmartWeakEventThreadSafe<EventHandler<FileOperationProgressEventArgs>> _uploadProgress = new FastSmartWeakEventThreadSafe<EventHandler<FileOperationProgressEventArgs>>();
        /// <summary>
        /// Reports upload progress forwarded from the data provider's UploadProgress callback.
        /// </summary>
        public event EventHandler<FileOperationProgressEventArgs> UploadProgress
        {
            add { _uploadProgress.Add(value); }
            remove { _uploadProgress.Remove(value); }
        }

        public event EventHandler Initialized
        {
            add { _initializedEvent.Add(value); }
            remove { _initializedEvent.Remove(value); }
        }

        /// <summary>
        /// Returns a projection for every id in input order, creating placeholder projections for
        /// ids not seen before. Only ids whose projection is neither Loaded nor NonExistent are
        /// requested, all in one LoadObjects call. The listener is subscribed only when something
        /// must be loaded, so a caller whose objects are all present gets no subscription. A
        /// repeated id appears twice in the result and in the load request.
        /// </summary>
        public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, IObjectsListener listener = null, OperationPriority priority = OperationPriority.Normal)
        {
            var projections = new List<PObject>();
            var loadNeeded = new List<Guid>();
            foreach (var id in ids)
            {
                var projection = _projections.GetOrAdd(id, _ => new PObject(id, this, _uiDispatcher));
                projections.Add(projection);
                if (projection.DataState != DataState.Loaded && projection.DataState != DataState.NonExistent)
                {
                    loadNeeded.Add(id);
                }
            }
            if (loadNeeded.Count > 0)
            {
                if (listener != null)
                {
                    // Subscribing before the load request means a reply that comes back at once
                    // still finds the listener.
                    Subscribe(loadNeeded, listener);
                }
                _dataProvider.LoadObjects(loadNeeded, priority);
            }
            return projections;
        }

        /// <summary>
        /// Never triggers a load; the projection keeps whatever state it already had, or starts as
        /// an empty placeholder.
        /// </summary>
        public IObject GetCachedObject(Guid id)
        {
            return _projections.GetOrAdd(id, x => new PObject(x, this, _uiDispatcher));
        }

        public IList<IObject> GetCachedObjects(IEnumerable<Guid> ids)
        {
            var ret = new List<IObject>();
            foreach (var id in ids)
            {
                var projection = _projections.GetOrAdd(id, x => new PObject(x, this, _uiDispatcher));
                ret.Add(projection);
            }
            return ret;
        }

        /// <summary>
        /// Stores each confirmed object, rebuilds its projection with any pending local changes
        /// laid over it, then sends one object notification for the whole batch. The input is
        /// materialized once because it is enumerated twice.
        /// </summary>
        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            var objects = (updated as IList<INObject>) ?? updated.ToList();
            foreach (var source in objects)
            {
                // The confirmed version is kept apart from the projection so local changes can
                // later be overlaid again or dropped.
                _storedObjects[source.Id] = source;
                UpdateProjection(GetObjectWithLocalChanges(source.Id));
            }
            _objectsPersonNotifierRegistry.Notify(objects.Select(o => o.Id), NotificationType.Object);
        }

        /// <summary>
        /// Marks only projections that already exist; ids never requested get no projection, but
        /// every id is still included in the notification.
        /// </summary>
        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            var list = ids.AsList();
            foreach (var id in list)
            {
                PObject obj;
                if (_projections.TryGetValue(id, out obj))
                {
                    obj.SetNonExistent();
                }
            }
            _objectsPersonNotifierRegistry.Notify(list, NotificationType.Object);
        }

        /// <summary>
        /// Same pattern as UpdateNonExistentObjects, but marks projections as having no data
        /// instead of not existing.
        /// </summary>
        public void NotInCache(IEnumerable<Guid> ids)
        {
            var list = ids.AsList();
            foreach (var id in list)
            {
                PObject obj;
                if (_projections.TryGetValue(id, out obj))
                {
                    obj.SetNoData();
                }
            }
            _objectsPersonNotifierRegistry.Notify(list, NotificationType.Object);
        }

        /// <summary>
        /// Passing setLoaded false lets Apply refresh a projection from local changes without
        /// marking it as loaded from the server.
        /// </summary>
        private void UpdateProjection(INObject source, bool setLoaded = true)
        {
            var projection = _projections.GetOrAdd(source.Id, id => new PObject(id, this, _uiDispatcher));
            projection.Init(source, setLoaded);
        }

        /// <summary>
        /// An id for which neither a stored object nor a pending local change yields an object is
        /// skipped.
        /// </summary>
        private void UpdateProjections(IEnumerable<Guid> ids, bool setLoaded = true)
        {
            foreach (var id in ids)
            {
                var source = GetObjectWithLocalChanges(id);
                if (source != null)
                {
                    UpdateProjection(source, setLoaded);
                }
            }
        }

        private readonly ConcurrentDictionary<Guid, INObject> _storedObjects = new ConcurrentDictionary<Guid, INObject>();
        /// <summary>
        /// Starts from the confirmed object, which may be null when the object exists only as a
        /// local creation, and lets the pending changesets rewrite it. The lookup passed to
        /// ApplyChanges reads another projection's source by id and expects that id to already have
        /// a projection.
        /// </summary>
        private INObject GetObjectWithLocalChanges(Guid id)
        {
            INObject obj;
            _storedObjects.TryGetValue(id, out obj);
            return _localChanges.ApplyChanges(id, obj, 
                pluginId => _projections[pluginId].Source);
        }

        /// <summary>
        /// Records changes locally and sends them on. With any policy other than MergeParallel, an
        /// open batch is committed first, a new changeset is built with a fresh id, the current
        /// time, the current person and the reason, and it is sent at once. With MergeParallel the
        /// changes join the open batch, which the timer, a later non-merge Apply or Dispose sends.
        /// Returns the changeset identity, or Guid.Empty when the change processor rejects the
        /// changes. Requires the current person to be set.
        /// </summary>
        public Guid Apply(IEnumerable<INChange> changes, string reason, ChangesetDataSource source = ChangesetDataSource.Native, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny, Guid? extensionId = null)
        {
            lock (_transactionChangesetLock)
            {
                // Committing the pending batch first keeps its changes ahead of this changeset in
                // the order the data provider receives them.
                if (_transactionContainer.TransactionChangeset != null && mergePolicy != MergeChangePolicy.MergeParallel)
                {
                    EndApplyChangesTransaction();
                }

                if (mergePolicy == MergeChangePolicy.MergeParallel)
                {
                    BeforeStorageApply();
                }

                var changesList = changes.AsList();
                IReadOnlyList<INChange> localChanges;
                // The processor may return a different list of changes to record; when it reports
                // failure nothing is registered, stored or sent.
                if (!_changeProcessor.ProcessChangesInline(this, changesList, out localChanges))
                {
                    return Guid.Empty;
                }

                var data = _transactionContainer.TransactionChangeset != null
                    ? _transactionContainer.TransactionChangeset.AddChanges(localChanges)
                    : new DChangesetData(Guid.NewGuid(), DateTime.UtcNow, _person.Id, reason,
                        localChanges.Select(x => x == null ? null : x.Dto), source, extensionId);

                // Order matters: the changeset is recorded in _localChanges before the projections
                // are rebuilt, so the overlay already contains these changes when
                // UpdateProjections runs.
                _syncStateProvider.RegisterChangeset(data);
                _localChanges.AddChangeset(data);
                UpdateProjections(localChanges.Select(x => x.New.Id), false);

                // Batched changes are sent only when the batch is committed, not here.
                if (_transactionContainer.TransactionChangeset == null)
                {
                    _dataProvider.Apply(data);
                }
                return data.Identity;
            }
        }

        public IGuidListSettings MountedItems { get; }

        public IGuidListSettings Workfolders { get; }

        private readonly IPrioritizedQueue _queue;
        public IPrioritizedQueue Queue
        {
            get { return _queue; }
        }

        private readonly IContextThreadDispatcher _storageDispatcher;

        public IContextThreadDispatcher StorageDispatcher
        {
            get { return _storageDispatcher; }
        }

        /// <summary>
        /// A batch holding more than this many changes is committed by the next MergeParallel apply
        /// before new changes are added. A batch can exceed the limit by the size of one apply: 990
        /// changes plus 20 gives 1010, and the following apply commits those 1010 and opens a new
        /// batch.
        /// </summary>
        private const int MAX_TRANSACTION_CHANGES = 1000;
        private readonly Timer _transactionTimer;

        /// <summary>
        /// The commit timer starts here and first ticks after one period. Metadata starts as an
        /// empty snapshot, so type and state lookups return their Null objects until UpdateMetadata
        /// runs.
        /// </summary>
        public ProjectionsRepository(IDataProvider dataProvider, IContextThreadDispatcher uiDispatcher,
            ISyncStateProvider syncStateProvider, IMessagesProvider messagesProvider,
            IChangeProcessor changeProcessor, ISubscriptionManager subscriptionManager, IPrioritizedQueue queue,
            IContextThreadDispatcher storageDispatcher)
        {
            _dataProvider = dataProvider;
            _uiDispatcher = uiDispatcher;
            _syncStateProvider = syncStateProvider;
            _messagesProvider = messagesProvider;
            _changeProcessor = changeProcessor;
            _subscriptionManager = subscriptionManager;
            _queue = queue;
            _storageDispatcher = storageDispatcher;
            _transactionTimer = new Timer(OnTransactionTimerTick, null, CommitTransactionTimeout, CommitTransactionTimeout);
            MountedItems = new MountedSettingsProvider(new SettingsProvider(this, storageDispatcher));
            Workfolders = new WorkfoldersProvider(new SettingsProvider(this, storageDispatcher));
            _cachedMetadata = new CachedMetadata(new DMetadata());
        }

        /// <summary>
        /// Runs inside Apply under _transactionChangesetLock. Opens a batch or keeps the current
        /// one, and in both cases stamps a new last-apply time, so the timer waits for a full quiet
        /// period after each batched apply. Needs the current person when it opens a new batch.
        /// </summary>
        private void BeforeStorageApply()
        {
            if (_transactionContainer.TransactionChangeset != null &&
                _transactionContainer.TransactionChangeset.Count > MAX_TRANSACTION_CHANGES)
            {
                // EndApplyChangesTransaction takes _transactionChangesetLock again; this is
                // allowed because a Monitor lock can be re-entered by the thread that holds it.
                CommitTransaction(true);
            }

            var lastApplyTimestamp = DateTime.UtcNow;
            var changeset = _transactionContainer.TransactionChangeset ??
                            new TransactionChangeset(_person.Id, lastApplyTimestamp);
            _transactionContainer = new TransactionContainer(changeset, lastApplyTimestamp);
        }

        /// <summary>
        /// Runs on a timer thread and only checks the idle time; the commit is queued on _queue at
        /// Normal priority, where CommitTransaction checks again because another apply may have
        /// extended the batch in the meantime.
        /// </summary>
        private void OnTransactionTimerTick(object state)
        {
            if (IsReadyToCommitTransaction())
            {
                _queue.BeginInvoke(() => CommitTransaction(false), (int) OperationPriority.Normal);
            }
        }

        /// <summary>
        /// With force true the batch is committed whatever its age; otherwise only once it has been
        /// quiet for longer than the timeout.
        /// </summary>
        private void CommitTransaction(bool force)
        {
            if (force || IsReadyToCommitTransaction())
            {
                EndApplyChangesTransaction();
            }
        }

        private bool IsReadyToCommitTransaction()
        {
            // Example: last apply at 12.000 s, now 12.201 s, so 201 ms is greater than 200 ms and
            // the batch is ready; at exactly 200 ms it is not.
            return _transactionContainer.TransactionChangeset != null && (DateTime.UtcNow - _transactionContainer.LastApplyTimestamp) > CommitTransactionTimeout;
        }

        /// <summary>
        /// Checks before and after taking the lock so the common no-batch case avoids locking,
        /// while two concurrent commits cannot both send the same batch.
        /// </summary>
        private void EndApplyChangesTransaction()
        {
            if (_transactionContainer.TransactionChangeset == null)
                return;

            lock (_transactionChangesetLock)
            {
                if (_transactionContainer.TransactionChangeset == null)
                    return;

                var accumulatedData = _transactionContainer.TransactionChangeset.GetChangesetData();
                // An empty batch is dropped without contacting the data provider.
                if (accumulatedData.Changes.Any())
                {
                    _dataProvider.Apply(accumulatedData);
                }

                // Clears the batch but keeps the last-apply time.
                _transactionContainer = new TransactionContainer(null, _transactionContainer.LastApplyTimestamp);
            }
        }

        /// <summary>
        /// Called when the data provider confirms a local changeset. An unknown identity is
        /// ignored. The affected projections are rebuilt without that changeset's overlay and
        /// marked loaded, and post-processing runs afterwards.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            HashSet<Guid> ids;
            if (!_localChanges.RemoveChangeset(identity, out ids))
                return;

            UpdateProjections(ids);
            _changeProcessor.PostProcessChanges(this, changes);
        }

        /// <summary>
        /// Any completed remote changeset triggers a resend of all unsent chat messages.
        /// </summary>
        public void RemoteChangeCompleted(Guid identity)
        {
            _messagesProvider.SendAllUnsentMessages();
        }

        /// <summary>
        /// The sync state error is reported even for an unknown identity. The local overlay is then
        /// removed and, unlike the success path, the affected objects' subscribers are notified
        /// here.
        /// </summary>
        public void LocalChangeError(Guid identity, Exception exception)
        {
            _syncStateProvider.OnChangesetError(identity, exception);
            HashSet<Guid> ids;
            if (!_localChanges.RemoveChangeset(identity, out ids))
                return;

            UpdateProjections(ids);
            _objectsPersonNotifierRegistry.Notify(ids, NotificationType.Object);
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
        }

        /// <summary>
        /// Swaps in a new snapshot before the notification is sent, so listeners read the new
        /// metadata. The notification carries null, so listeners get no payload and read the
        /// metadata from this repository.
        /// </summary>
        public void UpdateMetadata(INMetadata metadata)
        {
            _cachedMetadata = new CachedMetadata(metadata);
            // Same double-checked pattern in every update callback: a cheap unlocked check, then a
            // check under the lock so a flag is set and evaluated only once the repository is
            // known not to be initialized.
            if (!IsInitialized)
            {
                lock (_initializationLock)
                {
                    if (!IsInitialized)
                    {
                        _isMetadataInitialized = true;
                        UpdateIsInitialized();
                    }
                }
            }

            _metadataPersonNotifierRegistry.Notify(null);
        }

        /// <summary>
        /// Stores each person by id. If the current person is in the batch, the current-person copy
        /// is refreshed too, but the people-by-positions cache is rebuilt once at the end rather
        /// than per person.
        /// </summary>
        public void UpdatePeople(IEnumerable<INPerson> updated)
        {
            var people = updated.AsList();
            foreach (var p in people)
            {
                _persons[p.Id] = p;
                if (_person != null && _person.Id == p.Id)
                {
                    UpdatePersonInternal(p, false);
                }
            }

            if (!IsInitialized)
            {
                lock (_initializationLock)
                {
                    if (!IsInitialized)
                    {
                        _isPersonsInitialized = true;
                        UpdateIsInitialized();
                    }
                }
            }
            _personPersonNotifierRegistry.Notify(people);
            _peopleByPositionsCache.Update(_organisationUnits, _persons);
        }

        public void UpdatePerson(INPerson person)
        {
            UpdatePersonInternal(person, true);
        }

        /// <summary>
        /// A null person is stored as the current person, but sets no initialization flag and sends
        /// no notification.
        /// </summary>
        private void UpdatePersonInternal(INPerson person, bool updatePeopleByPositions)
        {            
            _person = person;
            if (person != null)
            {
                if (!IsInitialized)
                {
                    lock (_initializationLock)
                    {
                        if (!IsInitialized)
                        {
                            _isPersonInitialized = true;
                            UpdateIsInitialized();
                        }
                    }
                }

                _personPersonNotifierRegistry.Notify(new[] { person });
            }

            if (!updatePeopleByPositions)
            {
                return;
            }

            _peopleByPositionsCache.Update(_organisationUnits, _persons);
        }

        /// <summary>
        /// Upserts units by id; units missing from the batch are kept, not removed.
        /// </summary>
        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> updated)
        {
            var units = updated.AsList();
            foreach (var unit in units)
            {
                _organisationUnits[unit.Id] = unit;
            }

            if (!IsInitialized)
            {
                lock (_initializationLock)
                {
                    if (!IsInitialized)
                    {
                        _isOrganizationUnitsInitialized = true;
                        UpdateIsInitialized();
                    }
                }
            }
            _orgUnitPersonNotifierRegistry.Notify(units);
            _peopleByPositionsCache.Update(_organisationUnits, _persons);
        }

        /// <summary>
        /// Results are routed to the keeper registered for the search definition; results for
        /// removed or unknown searches are dropped.
        /// </summary>
        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            ISearchResultsKeeper keeper;
            if (_keepers.TryGetValue(searchResult.SearchDefinitionId, out keeper))
            {
                keeper.UpdateLocalSearchResult(searchResult);
            }
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            ISearchResultsKeeper keeper;
            if (_keepers.TryGetValue(searchResult.SearchDefinitionId, out keeper))
            {
                keeper.UpdateRemoteSearchResult(searchResult);
            }
        }

        /// <summary>
        /// Only one geometry listener is kept; the most recent GeometrySearch call decides which
        /// listener receives results.
        /// </summary>
        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            _geometrySearchListener?.UpdateSearchResult(searchResult.SearchDefinitionId, searchResult.Found);
        }

        public SynchronizationState GetSynchronizationState(Guid id)
        {
            return _syncStateProvider.GetSyncState(id);
        }

        public void Discard(IEnumerable<INObject> change)
        {
            _dataProvider.Discard(change);
        }

        public void DiscardChanges(Guid identity)
        {
            _dataProvider.DiscardChanges(identity);
        }

        public void RetryChanges(RetryChange retry)
        {
            _dataProvider.RetryChanges(retry);
        }

        #region ICleanableFileIdsListener
        /// <summary>
        /// The listener is stored under a new request id and receives the reply through
        /// UpdateCleanableFileIds.
        /// </summary>
        public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
        {
            var requestId = Guid.NewGuid();
            _cleanableFileIdsListeners[requestId] = listener;
            _dataProvider.LoadCleanableFileIds(requestId, rootId);
        }
        #endregion ICleanableFileIdsListener

        #region Messages
        /// <summary>
        /// Local broadcast subscribers are told about the message right after it is queued, before
        /// the provider has sent it.
        /// </summary>
        public void SendMessage(INMessage message)
        {
            _messagesProvider.AddMessage(message);
            _messagesBroadcastPersonNotifierRegistry.Notify(new INMessage[] {message});
        }

        public void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtcLocal, DateTime toUtcServer, int pageSize, IResultListener<INMessage> listener)
        {
            _messagesProvider.LoadMessages(chatId, fromUtc, toUtcLocal, toUtcServer, pageSize, listener);
        }

        public void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
        {
            _messagesProvider.LoadUnsentMessages(chatId, fromUtc, toUtc, pageSize, listener);
        }

        public void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IListener<INChatRelation> listener)
        {
            _messagesProvider.LoadAttachments(chatId, fromUtc, toUtc, pageSize, listener);
        }

        /// <summary>
        /// Requires the current person to be set; its id scopes the chat list.
        /// </summary>
        public void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated)
        {
            _messagesProvider.LoadChats(CurrentPerson().Id, next, count, listener, skipObjectRelated);
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener)
        {
            _messagesProvider.LoadRelatedChats(objectId, type, listener);
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            _messagesProvider.LoadFirstUnreadMessage(chatId, personId, requestingListener);
        }

        public void LoadChat(Guid chatId, IResultListener<INChatInfo> listener)
        {
            _messagesProvider.LoadChat(chatId, CurrentPerson().Id, listener);
        }

        public void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener)
        {
            _messagesProvider.LoadPersonalChat(personId, CurrentPerson().Id, listener);
        }

        public void SearchCachedChats(IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> listener)
        {
            _messagesProvider.SearchCachedChats(CurrentPerson().Id, titleWords, personIds, skipObjectRelated, listener);
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener)
        {
            _messagesProvider.LoadChatMembers(chatId, listener);
        }

        public void TypingMessage(Guid chatId)
        {
            _messagesProvider.TypingMessage(chatId);
        }
        #endregion Messages

        #region History

        /// <summary>
        /// An empty id list completes at once with no items. Otherwise the pending task is
        /// registered before the load is requested, so the reply in UpdateHistoryItems can find it.
        /// </summary>
        public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
        {
            var list = ids.AsList();
            if (!list.Any())
            {
                return Task.FromResult(Enumerable.Empty<INHistoryItem>());
            }
            var completion = new HistoryItemTask(list);
            _historyItemTasks[completion] = 0;
            _dataProvider.LoadHistoryItems(list);
            return completion.Task;
        }

        #endregion History

        #region Remote Iterative Load

        public Task<List<INMessage>> LoadMessagesAsync(Guid chatId, DateTime fromUtc, DateTime toUtcServer, int pageSize)
        {
            // The listener's task completes when the provider delivers the page.
            var receiver = new OneTimeListener<INMessage>();
            _messagesProvider.LoadMessagesFromServer(chatId, fromUtc, toUtcServer, pageSize, receiver);
            return receiver.Task;
        }

        public Task<List<INChatMember>> LoadMembersAsync(Guid chatId, DateTime fromUtc)
        {
            var receiver = new OneTimeListener<INChatMember>();
            _messagesProvider.LoadChatMembersFromServer(chatId, fromUtc, receiver);
            return receiver.Task;
        }

        public Task<INChatInfo> LoadChatAsync(Guid id)
        {
            //Notify to UiDispatcher
            ChatListener receiver = new ChatListener(_uiDispatcher);
            _messagesProvider.LoadChatFromServer(id, receiver);
            return receiver.Task;
        }

        #endregion Remote Iterative Load

        #region PublishAutomationEvent

        public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
        {
            _dataProvider.PublishAutomationEvent(automationEventArgs);
        }

        #endregion PublishAutomationEvent

        #region Server Commands
        /// <summary>
        /// RunContinuationsAsynchronously keeps the caller's continuations from running inline on
        /// the thread that calls UpdateCommandResult or UpdateCommandError. The entry is registered
        /// before the command is sent so an immediate reply finds it.
        /// </summary>
        public Task<PServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data)
        {
            var requestId = Guid.NewGuid();
            
            var task = new TaskCompletionSource<PServerCommandRequestResult>(TaskCreationOptions
                .RunContinuationsAsynchronously);
            _serverCommands[requestId] = task;
            _dataProvider.InvokeServerCommand(commandName, requestId, data);
            return task.Task;
        }
        #endregion Server Commands

        #region CustomNotifications
        /// <summary>
        /// Subscribes the data provider on every call, even when the name already has listeners.
        /// </summary>
        public void SubscribeCustomNotifications<T>(string name, object listener)
        {
            _customNotificationListeners.Add(name, listener);
            _dataProvider.SubscribeCustomNotifications(name);
        }

        /// <summary>
        /// The data provider is unsubscribed only when the last listener for that name is gone.
        /// </summary>
        public void UnsubscribeCustomNotifications<T>(string name, object listener)
        {
            _customNotificationListeners.Remove(name, listener);
            if (!_customNotificationListeners[name].Any())
            {
                _dataProvider.UnsubscribeCustomNotifications(name);
            }
        }

        /// <summary>
        /// The returned proxy hands the data it produces to the callback, which sends it to the
        /// data provider under the given name.
        /// </summary>
        public T CreateCustomNotificationProxy<T>(string name) where T: class
        {
            return CallUtility.CreateCallProxy<T>(data =>
            {
                _dataProvider.SendCustomNotification(name, data);
            });
        }
        #endregion CustomNotifications

        #region ExternalTasks
        /// <summary>
        /// The returned task is already complete; it reflects only that the request was handed to
        /// the data provider.
        /// </summary>
        public Task CreateExternalTaskAsync(INExternalTask task)
        {
            _dataProvider.CreateExternalTask(task);
            return Task.CompletedTask;
        }

        public Task CancelTaskAsync(Guid id)
        {
            _dataProvider.CancelTask(id);
            return Task.CompletedTask;
        }
        #endregion ExternalTasks

        public IObjectSecurity GetObjectSecurity()
        {
            return _dataProvider.GetObjectSecurity();
        }

        /// <summary>
        /// Each incoming batch is offered to every pending history request, and a request is
        /// removed only once it reports completion. Keys returns a snapshot, so removing entries
        /// during the loop is allowed.
        /// </summary>
        public void UpdateHistoryItems(
            IEnumerable<INHistoryItem> items)
        {
            foreach (var completion in _historyItemTasks.Keys)
            {
                if (!completion.TryComplete(items))
                    continue;
                byte value;
                _historyItemTasks.TryRemove(completion, out value);
            }
        }

        #region Server Commands
        /// <summary>
        /// TryRemove makes the first callback for a request id the only one that completes the
        /// task; unknown or already handled ids are ignored.
        /// </summary>
        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            TaskCompletionSource<PServerCommandRequestResult> task;
            if (_serverCommands.TryRemove(requestId, out task))
            {
                task.SetResult(new PServerCommandRequestResult(data, result));
            }
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            TaskCompletionSource<PServerCommandRequestResult> task;
            if (_serverCommands.TryRemove(requestId, out task))
            {
                task.SetException(exception);
            }
        }

        /// <summary>
        /// Scans every cached projection and notifies those whose source context contains the given
        /// object id, in one batch; nothing is sent when no projection matches.
        /// </summary>
        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            var toNotify = new List<Guid>();
            foreach (var obj in _projections.Values)
            {
                if (obj.Source.Context.Contains(objectId))
                {
                    toNotify.Add(obj.Id);
                }
            }

            if (toNotify.Any())
            {
                _objectsPersonNotifierRegistry.Notify(toNotify, NotificationType.Object);
            }
        }

        /// <summary>
        /// Each listener registered under the name receives the raw data through CallUtility.
        /// </summary>
        public void NotifyCustomNotification(string name, byte[] data)
        {
            foreach (var listener in _customNotificationListeners[name])
            {
                CallUtility.Call(listener, data);
            }
        }

        #endregion Server Commands

        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            INOrganisationUnit unit;
            // An unknown id yields DOrganisationUnit.Null rather than null.
            return !_organisationUnits.TryGetValue(id, out unit) ? DOrganisationUnit.Null : unit;
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _organisationUnits;
        }

        /// <summary>
        /// Returns null for units that are not positions. A Person value of -1 leaves only the vice
        /// persons as candidates. Main takes the first candidate and returns null when there is
        /// none, which FirstOrDefault signals with 0. Active returns the first candidate who is not
        /// inactive: with Person 5 and VicePersons [7, 5] the candidates are [5, 7], and if person
        /// 5 is inactive the result is person 7.
        /// </summary>
        public INPerson GetPersonOnOrganisationUnit(int id, PersonOnPositionKind kind)
        {
            var unit = GetOrganisationUnit(id);

            if (unit.Kind != OrgUnitKind.Position)
                return null;

            IEnumerable<int> enumerable;

            if (unit.Person == -1)
            {
                var vicePersons = unit.VicePersons;
                enumerable = vicePersons;
            }
            else
            {
                // The primary holder is listed first, so Main prefers them. Union removes
                // the holder from the list if they also appear as a vice person.
                enumerable = new[] {unit.Person}.Union(unit.VicePersons);
            }

            switch (kind)
            {
                case PersonOnPositionKind.Main:
                    var personId = enumerable.FirstOrDefault();
                    return personId == 0 ? null : GetPerson(personId);
                case PersonOnPositionKind.Active:
                {
                    foreach (var candidateId in enumerable)
                    {
                        var person = GetPerson(candidateId);
                        if (person != null && !person.IsInactive)
                        {
                            return person;
                        }
                    }
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared settings object at once; when it is not yet loaded a load is
        /// requested, and UpdateSettings fills the same object later. Each call made before loading
        /// finishes sends another request.
        /// </summary>
        public ISettings GetPersonalSettings()
        {
            if (_settings.DataState != DataState.Loaded)
            {
                _dataProvider.LoadPersonalSettings(Guid.NewGuid());
            }
            return _settings;
        } 

        /// <summary>
        /// Always requests a load and returns the same shared object that personal settings use.
        /// </summary>
        public ISettings GetCommonSettings()
        {
            _dataProvider.LoadCommonSettings(Guid.NewGuid());
            return _settings;
        }

        /// <summary>
        /// Registering the same search definition id again replaces the earlier keeper.
        /// </summary>
        public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            _keepers[searchDefinition.Id] = new SearchResultKeeper(listener);
            _dataProvider.AddSearch(searchDefinition);
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            ISearchResultsKeeper keeper;
            if (_keepers.TryRemove(searchDefinitionId, out keeper))
            {
                _dataProvider.RemoveSearch(searchDefinitionId);
            }
        }

        /// <summary>
        /// Sends the search string as UTF-8 to the text-search server command and reads the reply
        /// as JSON in the FileContentSearchResult shape. A faulted task, a null result or a server
        /// error gives the listener an empty list with a total of -1. Exception is checked before
        /// Result because reading Result on a faulted task throws. The result goes straight to the
        /// listener, not through the registered keeper.
        /// </summary>
        public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            _keepers[searchDefinition.Id] = new FileSearchResultsKeeper(listener);
            var bytes = Encoding.UTF8.GetBytes(searchDefinition.Request.SearchString);
            InvokeServerCommandAsync("PilotTextSearch.Search", bytes)
                .ContinueWith((resultTask) =>
                {
                    if (resultTask.Exception != null || resultTask.Result == null || resultTask.Result.Result == ServerCommandResult.Error)
                    {
                        listener.UpdateSearchResult(searchDefinition.Id, Array.Empty<Guid>(), -1, SearchResultKind.Files);
                        return;
                    }
                    var result = JsonConvert.DeserializeObject<FileContentSearchResult>(Encoding.UTF8.GetString(resultTask.Result.Data));
                    listener.UpdateSearchResult(searchDefinition.Id, result.Found, result.TotalHits, SearchResultKind.Files);
                });
        }

        /// <summary>
        /// Negative totals used in a geometry search result to report failure instead of a count.
        /// </summary>
        public enum ExternalSearcherErrorCode
        {
            NotResponding = -1,
            InternalError = -2
        }

        /// <summary>
        /// Stores the listener for later UpdateGeometrySearchResult calls, then sends the search
        /// pattern as UTF-8 JSON to the draft-search server command. Failure to get a result
        /// reports NotResponding (-1); a server error reports InternalError (-2). On success every
        /// found draft becomes one result entry, each carrying the overall TotalFound as its Total.
        /// </summary>
        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
            _geometrySearchListener = listener;

            var settings = new SearchPattern
            {
                RaySegments =  searchDefinition.SearchPattern,
                PageSize = searchDefinition.PageSize,
                AngularTolerance = searchDefinition.AngularTolerance,
                AllowRotate = searchDefinition.AllowRotate,
                PageIdx = searchDefinition.PageIndex
            };

            var settingsStr = JsonConvert.SerializeObject(settings);
            var bytes = Encoding.UTF8.GetBytes(settingsStr);
            InvokeServerCommandAsync("PilotDraftSearch.Search", bytes).ContinueWith((resultTask) =>
            {
                if (resultTask.Exception != null || resultTask.Result == null)
                {
                    listener.UpdateSearchResult(searchDefinition.Id, new[] {new DGeometrySearchResultInfo
                    {
                        Total = (int)ExternalSearcherErrorCode.NotResponding
                    }});
                    return;
                }

                if(resultTask.Result.Result == ServerCommandResult.Error)
                {
                    listener.UpdateSearchResult(searchDefinition.Id, new[] {new DGeometrySearchResultInfo
                    {
                        Total = (int)ExternalSearcherErrorCode.InternalError,
                    }});
                    return;
                }
                
                var jsonStr = Encoding.UTF8.GetString(resultTask.Result.Data);
                var answer = JsonConvert.DeserializeObject<DGeometrySearchResultAnswer>(jsonStr);

                // Select is lazy, so the mapping runs when the listener enumerates the result.
                var dtoInfos = answer.Found.Select(draft => new DGeometrySearchResultInfo
                {
                    ThumbName = draft.ThumbName,
                    Thumbnail = draft.Thumbnail,
                    ObjectId = draft.ObjectId,
                    Total = answer.TotalFound,
                    X = draft.X,
                    Y = draft.Y,
                    LeftUpX = draft.LeftUpX,
                    LeftUpY = draft.LeftUpY
                });
                
                listener.UpdateSearchResult(searchDefinition.Id, dtoInfos);
            });
        }

        public void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener, MessageSearchKind searchKind)
        {
            _messagesProvider.SearchMessages(searchDefinition, listener, searchKind);
        }

        public void RemoveNotificationFromLocalCache(IEnumerable<Guid> ids)
        {
            _dataProvider.DeleteNotifications(ids);
        }

        public void ClearNotificationsLocalCache()
        {
            _dataProvider.DeleteAllNotifications();
        }

        public INMetadata GetMetadata()
        {
            // The accessors below all read the current snapshot; unknown ids or names yield the
            // matching Null object.
            return _cachedMetadata.Source;
        }

        public long GetMetadataVersion()
        {
            return _cachedMetadata.Version;
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _cachedMetadata.Types;
        }

        public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
        {
            return ids.Select(GetType);
        }

        public INType GetType(int id)
        {
            INType type;
            return _cachedMetadata.Types.TryGetValue(id, out type) ? type : MType.Null;
        }

        /// <summary>
        /// Linear scan that skips deleted types; if several live types share a name, the first one
        /// in dictionary enumeration order is returned.
        /// </summary>
        public INType GetType(string name)
        {
            foreach (var type in _cachedMetadata.Types)
            {
                if (!type.Value.IsDeleted && type.Value.Name == name)
                    return type.Value;
            }
            return MType.Null;
        }

        public INUserState GetUserState(string name)
        {
            INUserState state;
            return _cachedMetadata.States.TryGetValue(name, out state) ? state : MUserState.Null;
        }

        public INUserState GetUserState(Guid id)
        {
            INUserState state;
            return _cachedMetadata.StatesById.TryGetValue(id, out state) ? state : MUserState.Null;
        }

        public INUserStateMachine GetStateMachine(Guid id)
        {
            INUserStateMachine stateMachine;
            return _cachedMetadata.StateMachines.TryGetValue(id, out stateMachine) ? stateMachine : MUserStateMachine.Null;
        }

        public IEnumerable<INUserState> GetUserStates()
        {
            return _cachedMetadata.States.Values;
        }

        public IReadOnlyDictionary<Guid, INUserState> GetUserStatesById()
        {
            return _cachedMetadata.StatesById;
        }

        public IObject GetObject(Guid id)
        {
            // Goes through GetObjects, so a missing object is requested but no listener is
            // subscribed.
            return GetObjects(new[] { id }).First();
        }

        public INPerson GetPerson(int id)
        {
            INPerson person;
            return !_persons.TryGetValue(id, out person) ? DPerson.Null : person;
        }

        public Guid GetDatabaseId()
        {
            // Guid.Empty until UpdateDatabaseInfo has run.
            return _databaseId;
        }

        public IReadOnlyDictionary<int, INPerson> GetPeopleByPositions()
        {
            return _peopleByPositionsCache.GetPeopleByPositions();
        }

        public INPerson CurrentPerson()
        {
            // Null until UpdatePerson delivers the current person.
            return _person;
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            // Returns the live concurrent dictionary, so callers see later updates.
            return _persons;
        }

        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            _objectsPersonNotifierRegistry.Subscribe(ids, listener);
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            _objectsPersonNotifierRegistry.Unsubscribe(ids, listener);
        }

        public void Subscribe(IListener<INMetadata> listener)
        {
            _metadataPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INMetadata> listener)
        {
            _metadataPersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            _personPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INPerson> listener)
        {
            _personPersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INOrganisationUnit> listener)
        {
            _orgUnitPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INOrganisationUnit> listener)
        {
            _orgUnitPersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INNotification> listener)
        {
            _notificationsNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INNotification> listener)
        {
            _notificationsNotifier.Unsubscribe(listener);
        }

        public void Subscribe(IListener<NRestored> listener)
        {
            _restorerPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<NRestored> listener)
        {
            _restorerPersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INSettings> listener)
        {
            _settingsPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INSettings> listener)
        {
            _settingsPersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            _readHistoryNotifier.Subscribe(annotationId, objectsListener);
        }

        public void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            _readHistoryNotifier.Unsubscribe(annotationId, objectsListener);
        }

        public void Subscribe(IListener<INMessage> listener)
        {
            _messagesBroadcastPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INMessage> listener)
        {
            _messagesBroadcastPersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            _messagesNotifier.Subscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            _messagesNotifier.Unsubscribe(chatId, listener);
        }

        public void Subscribe(IListener<PersonOnlineStateInfo> listener)
        {
            _personOnlineStatePersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<PersonOnlineStateInfo> listener)
        {
            _personOnlineStatePersonNotifierRegistry.Unsubscribe(listener);
        }

        public void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            _typingNotifier.Subscribe(chatId, listener);
        }

        public void Subscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            _chatMembersNotifier.Subscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            _chatMembersNotifier.Unsubscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            _typingNotifier.Unsubscribe(chatId, listener);
        }

        public void Subscribe(IListener<INChatInfo> listener)
        {
            _chatsPersonNotifierRegistry.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INChatInfo> listener)
        {
            _chatsPersonNotifierRegistry.Unsubscribe(listener);
        }

        /// <summary>
        /// Clears every notifier and registry except the read-history and attachments notifiers,
        /// which are left as they are.
        /// </summary>
        public void UnsubscribeAll()
        {
            _objectsPersonNotifierRegistry.UnsubscribeAll();
            _metadataPersonNotifierRegistry.UnsubscribeAll();
            _personPersonNotifierRegistry.UnsubscribeAll();
            _orgUnitPersonNotifierRegistry.UnsubscribeAll();
            _notificationsNotifier.UnsubscribeAll();
            _restorerPersonNotifierRegistry.UnsubscribeAll();
            _settingsPersonNotifierRegistry.UnsubscribeAll();
            _chatsPersonNotifierRegistry.UnsubscribeAll();
            _chatMembersNotifier.UnsubscribeAll();
            _messagesBroadcastPersonNotifierRegistry.UnsubscribeAll();
            _messagesNotifier.UnsubscribeAll();
            _typingNotifier.UnsubscribeAll();
            _personOnlineStatePersonNotifierRegistry.UnsubscribeAll();
        }

        /// <summary>
        /// The flag is set under _initializationLock, so UpdateIsInitialized cannot raise
        /// Initialized after disposal starts. The pending batch is committed before the timer is
        /// stopped, so batched changes are still sent; caches and pending request maps are then
        /// cleared, and their tasks are not completed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            lock (_initializationLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }

            CommitTransaction(true);
            _transactionTimer?.Dispose();
            
            UnsubscribeAll();

            _initializedEvent.Clear();
            _uploadProgress.Clear();

            _persons.Clear();
            _organisationUnits.Clear();
            _storedObjects.Clear();
            _projections.Clear();
            _notifications.Clear();
            _keepers.Clear();

            _cleanableFileIdsListeners.Clear();
            _historyItemTasks.Clear();
            _serverCommands.Clear();
        }

        public void GetAnnotationCorrespondenceHistory(Guid annotationId)
        {
            _dataProvider.LoadCorrespondenceHistoryForAnnotation(annotationId);
        }

        public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> correspondenceIds)
        {
            var history = new DAnnotationCorrespondenceHistory { AnnotationId = annotationId, CorrespondenceIds = correspondenceIds };
            _dataProvider.InsertOrReplaceCorrespondenceHistoryForAnnotation(history);
        }

        public void DeleteAnnotationCorrespondenceHistory(Guid annotationId)
        {
            _dataProvider.DeleteCorrespondenceHistoryForAnnotation(annotationId);
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            _dataProvider.Apply(updateInfo);
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            _dataProvider.Apply(updateInfo);
        }

        public void ChangeSettings(INSettingsChange change)
        {
            _dataProvider.ChangeSettings(change);
        }

        #region IStateDataLoader
        /// <summary>
        /// Only metadata is requested here; IsInitialized turns true once all six update callbacks
        /// have delivered their part.
        /// </summary>
        public void Initialize()
        {
            _dataProvider.LoadMetadata();
        }

        /// <summary>
        /// Implemented explicitly because the class also has a public UploadProgress event with the
        /// same name.
        /// </summary>
        void IDataProviderListener.UploadProgress(long completed, long total)
        {
            _uploadProgress.Raise(this, new FileOperationProgressEventArgs(completed, total));
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            _databaseId = databaseId;

            if (!IsInitialized)
            {
                lock (_initializationLock)
                {
                    if (!IsInitialized)
                    {
                        _isDatabaseIdInitialized = true;
                        UpdateIsInitialized();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Always runs under _initializationLock. When all six flags are set and the repository is
        /// not disposed, IsInitialized becomes true, Initialized is queued on the UI dispatcher,
        /// and the buffered notifications are sent once and cleared. Setting IsInitialized before
        /// the flush sends later notifications straight to subscribers instead of the buffer.
        /// </summary>
        private void UpdateIsInitialized()
        {
            if (_isMetadataInitialized && _isPersonsInitialized && _isPersonInitialized && _isOrganizationUnitsInitialized &&
                _isDatabaseIdInitialized && _isSettingsInitialized)
            {
                if (_isDisposed)
                {
                    return;
                }
                IsInitialized = true;
                _uiDispatcher.BeginInvoke(() => _initializedEvent.Raise(this, EventArgs.Empty));
                _notificationsNotifier.Notify(_notifications.Keys.ToArray());
                _notifications.Clear();
            }
        }
        /// <summary>
        /// Before initialization notifications are buffered in a set, so equal notifications
        /// collapse into one; after initialization they are passed straight on.
        /// </summary>
        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            if (!IsInitialized)
            {
                lock (_initializationLock)
                {
                    if (!IsInitialized)
                    {
                        foreach (var notification in notifications)
                        {
                            _notifications[notification] = 0;
                        }
                        return;
                    }
                }
            }
            _notificationsNotifier.Notify(notifications);
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            // Typing events are routed to the subscribers of their chat.
            _typingNotifier.Notify(new[] {new TypingMessageInfo(chatId, personId)}, x => x.ChatId);
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            // The title is built from the object with its type.
            _restorerPersonNotifierRegistry.Notify(new[] { new NRestored(nObject.GetTitle(type), outputPath) });
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            _objectsPersonNotifierRegistry.Notify(ids, NotificationType.SyncState); 
        }

        /// <summary>
        /// Local and remote settings follow the same path; the request id is not used.
        /// </summary>
        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            UpdateSettings(settings);
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            UpdateSettings(settings);
        }

        /// <summary>
        /// Updates the shared settings object in place, then sets the settings flag and sends the
        /// update to subscribers.
        /// </summary>
        private void UpdateSettings(INSettings settings)
        {
            _settings.Init(settings);

            if (!IsInitialized)
            {
                lock (_initializationLock)
                {
                    if (!IsInitialized)
                    {
                        _isSettingsInitialized = true;
                        UpdateIsInitialized();
                    }
                }
            }

            _settingsPersonNotifierRegistry.Notify(new List<INSettings> { settings });
        }

        public void SettingsChangeCompleted(Guid identity)
        {
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            _readHistoryNotifier.Notify(annotationId, history);
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            // TryRemove delivers the reply once to the listener that asked and drops replies with
            // unknown ids.
            ICleanableFileIdsListener listener;
            if (_cleanableFileIdsListeners.TryRemove(requestId, out listener))
            {
                listener.UpdateCleanableFileIds(ids);
            }
        }

        /// <summary>
        /// Without a requesting listener the chats go to all chat subscribers. With one, only that
        /// listener receives them, and null entries are replaced by empty chat info.
        /// </summary>
        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null)
        {
            if (requestingListener == null)
            {
                _chatsPersonNotifierRegistry.Notify(chatInfos);
            }
            else
            {
                var dchatInfos = chatInfos.Select(x => x ?? new DChatInfo());
                requestingListener.Notify(dchatInfos, resultKind);
            }
        }

        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null)
        {
            if (requestingListener == null)
            {
                // Members are routed to subscribers of their own chat.
                _chatMembersNotifier.Notify(members, x => x.ChatId, resultKind);
            }
            else
            {
                requestingListener.Notify(members, resultKind);
            }
        }

        /// <summary>
        /// Collects every attachment of every message and stamps it with the message's actual time
        /// converted to local time; this changes the attachment objects themselves. Without a
        /// requesting listener all relations are routed under the given chat id.
        /// </summary>
        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            var relations = new List<DChatRelation>();
            foreach (var message in messages)
            {
                foreach (var attachment in Core.DMessageExtensions.GetMessageData<DTextMessageData>(message).Attachments)
                {
                    attachment.AttachedTime = Core.DMessageExtensions.GetActualDateTime(message).ToLocalTime();
                    relations.Add(attachment);
                }
            }

            if (requestingListener == null)
            {
                _attachmentsNotifier.Notify(relations, relation => chatId);
            }
            else
            {
                requestingListener.Notify(relations);
            }
        }

        public void NotifyPersonOnline(int personId)
        {
            _personOnlineStatePersonNotifierRegistry.Notify(new[] { new PersonOnlineStateInfo(personId, true) });
        }

        public void NotifyPersonOffline(int personId)
        {
            _personOnlineStatePersonNotifierRegistry.Notify(new[] { new PersonOnlineStateInfo(personId, false) });
        }

        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            // Materialized once because the broadcast path enumerates the messages twice.
            var messagesList = messages.ToList();
            if (requestingListener == null)
            {
                //Listener for broadcast subscription 
                _messagesBroadcastPersonNotifierRegistry.Notify(messagesList);
                // The same messages also go to the per-chat subscribers, routed by each message's
                // ChatId.
                _messagesNotifier.Notify(messagesList, x => x.ChatId, resultKind);
            }
            else
            {
                requestingListener.Notify(messagesList, resultKind);
            }
        }

        public void CheckIsOnline(int personId)
        {
            _messagesProvider.CheckIsOnline(personId);
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            return _subscriptionManager.GetSubscribers(obj);
        }

        #region Remote Iterative Load

        /// <summary>
        /// Requires the current person to be set; the listener's task completes with the loaded
        /// page.
        /// </summary>
        public Task<List<INChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true)
        {
            var receiver = new OneTimeListener<INChatInfo>();
            _messagesProvider.LoadChats(CurrentPerson().Id, next, count, receiver, skipObjectRelated);
            return receiver.Task;
        }

        #endregion

        /// <summary>
        /// Shape of the JSON reply read by ContentSearch: the ids of matching objects and the total
        /// number of hits.
        /// </summary>
        class FileContentSearchResult
        {
            public HashSet<Guid> Found { get; set; }
            
            public int TotalHits { get; set; }
        }
    }
}
