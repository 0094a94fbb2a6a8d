/*
 * Keeps the client's in-memory view of server data: metadata, people, organisation units, settings
 * and object projections. It also relays chat, search and server-command traffic between consumers
 * and the data and message providers. Load requests go out to IDataProvider, and the results come
 * back through the Update* listener callbacks, which refresh the caches and notify subscribers.
 * Local edits pass through Apply: the change processor filters them, and the changeset is recorded
 * as pending and laid over the stored objects until LocalChangeCompleted or LocalChangeError
 * removes it. Requests whose answers arrive later are matched to their callers by generated
 * request ids. Initialized is raised only after all six kinds of startup data have been delivered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Client.Data;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Client.Common;
using Newtonsoft.Json;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Client.Services.ChangeProcessorService;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Serves two sides: consumers call the IProjectionsRepository and IStateDataLoader members,
    /// while the data provider and messages provider call back into the listener members with
    /// loaded data, results and errors.
    /// </summary>
    class ProjectionsRepository : IProjectionsRepository, IStateDataLoader, IDataProviderListener, LocalStorage.Messages.IMessagesProviderListener
    {
        /// <summary>
        /// Backs the Initialized event; UpdateIsInitialized raises it at most once, on the first
        /// call that finds every startup flag set.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _initializedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();
        protected readonly IDataProvider _dataProvider;
        /// <summary>
        /// Keyed by type id. UpdateMetadata overwrites entries but never clears this dictionary, so
        /// a type missing from a later metadata snapshot stays cached.
        /// </summary>
        private readonly Dictionary<int, INType> _types = new Dictionary<int, INType>();
        /// <summary>
        /// Name lookup ignores case, so states named "Draft" and "draft" share one key and the
        /// later one in the metadata wins. It is rebuilt from scratch on every metadata update.
        /// </summary>
        private readonly Dictionary<string, INUserState> _states = new Dictionary<string, INUserState>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Same states as _states but keyed by id; the two dictionaries are cleared and refilled
        /// together.
        /// </summary>
        private readonly Dictionary<Guid, INUserState> _statesById = new Dictionary<Guid, INUserState>();
        private readonly Dictionary<Guid, INUserStateMachine> _stateMachines = new Dictionary<Guid, INUserStateMachine>();
        private readonly Dictionary<int, INPerson> _persons = new Dictionary<int, INPerson>();
        private readonly Dictionary<int, INOrganisationUnit> _organisationUnits = new Dictionary<int, INOrganisationUnit>();
        /// <summary>
        /// Object change notifications keyed by object id; subscribers register for specific ids
        /// through Subscribe(ids, listener).
        /// </summary>
        private readonly Notifier _objectsNotifier = new Notifier();
        private readonly PSettings _settings = new PSettings();
        private readonly Core.Notifier<INMetadata> _metadataNotifier = new Core.Notifier<INMetadata>();
        private readonly Core.Notifier<INPerson> _personNotifier = new Core.Notifier<INPerson>();
        private readonly Core.Notifier<INOrganisationUnit> _orgUnitNotifier = new Core.Notifier<INOrganisationUnit>();
        private readonly DeferredNotifier<INNotification> _notificationsNotifier = new DeferredNotifier<INNotification>();
        private readonly Core.Notifier<NRestored> _restorerNotifier = new Core.Notifier<NRestored>();
        private readonly Core.Notifier<INSettings> _settingsNotifier = new Core.Notifier<INSettings>();
        private readonly Core.Notifier<INChatInfo> _chatsNotifier = new Core.Notifier<INChatInfo>();
        /// <summary>
        /// Per-chat message notifier that also carries a LoadResultKind; UpdateMessages keys it by
        /// each message's ChatId.
        /// </summary>
        private readonly NotifierResultEx<INMessage> _messagesNotifier = new NotifierResultEx<INMessage>();
        private readonly NotifierResultEx<INChatMember> _chatMembersNotifier = new NotifierResultEx<INChatMember>();
        private readonly NotifierEx<INChatRelation> _attachmentsNotifier = new NotifierEx<INChatRelation>();
        private readonly Core.Notifier<INMessage> _messagesBroadcastNotifier = new Core.Notifier<INMessage>();
        private readonly NotifierEx<TypingMessageInfo> _typingNotifier = new NotifierEx<TypingMessageInfo>();
        /// <summary>
        /// Keyed by annotation id; fed by UpdateReadAnnotationCorrespondence.
        /// </summary>
        private readonly AnnotationReadHistoryNotifier<Guid> _readHistoryNotifier = new AnnotationReadHistoryNotifier<Guid>();
        /// <summary>
        /// Search result keepers by search definition id. Local and remote results for an id with
        /// no keeper are dropped.
        /// </summary>
        private readonly Dictionary<Guid, ISearchResultsKeeper> _keepers = new Dictionary<Guid, ISearchResultsKeeper>();
        /// <summary>
        /// This flag and the other _is*Initialized flags are the six conditions UpdateIsInitialized
        /// checks. Each one is set only by its own update method and is never reset.
        /// </summary>
        private bool _isMetadataInitialized;
        private long _metadataVersion;
        private INMetadata _metadata;
        private bool _isPersonsInitialized;
        /// <summary>
        /// Holds notifications received before initialization completes. They are flushed once to
        /// _notificationsNotifier and then cleared.
        /// </summary>
        private readonly List<INNotification> _notifications = new List<INNotification>();
        private bool _isOrganizationUnitsInitialized;
        /// <summary>
        /// The last version of each object delivered by the provider, without local edits.
        /// Projections are rebuilt from this plus any pending local changesets.
        /// </summary>
        private readonly Dictionary<Guid, INObject> _storedObjects = new Dictionary<Guid, INObject>();
        /// <summary>
        /// One PObject per id, handed out to callers and reused on every update so that held
        /// references see new data. GetObjects creates entries as empty placeholders before any
        /// data arrives, and the shown code never removes an entry.
        /// </summary>
        private readonly Dictionary<Guid, PObject> _projections = new Dictionary<Guid, PObject>();
        /// <summary>
        /// Pending local changesets, from Apply until their completion or error callback;
        /// GetObjectWithLocalChanges lays them over stored objects.
        /// </summary>
        private readonly ProjectionsRepositoryLocalChanges _localChanges = new ProjectionsRepositoryLocalChanges();
        private readonly ISyncStateProvider _syncStateProvider;
        private readonly IExtensionsService _extensionsService;
        private readonly Dictionary<Guid, ICleanableFileIdsListener> _cleanableFileIdsListeners = new Dictionary<Guid, ICleanableFileIdsListener>();
        private readonly LocalStorage.Messages.IMessagesProvider _messagesProvider;
        /// <summary>
        /// Pending GetHistoryItemsAsync requests; each one leaves the set once a delivered batch
        /// completes it.
        /// </summary>
        private readonly HashSet<HistoryItemTask> _historyItemTasks = new HashSet<HistoryItemTask>();
        /// <summary>
        /// Pending InvokeServerCommand calls by request id; each entry is removed when its result
        /// or error arrives.
        /// </summary>
        private readonly Dictionary<Guid, TaskCompletionSource<ServerCommandRequestResult>> _serverCommands = new Dictionary<Guid, TaskCompletionSource<ServerCommandRequestResult>>();
        private readonly Client.Services.ChangeProcessorService.IChangeProcessor _changeProcessor;
        /// <summary>
        /// Tracks the current user separately from _isPersonsInitialized, which covers the people
        /// directory.
        /// </summary>
        private bool _isPersonInitialized;
        /// <summary>
        /// Current user; null until UpdatePerson receives a non-null person. Apply,
        /// BeginApplyChangesTransaction and the chat loaders read its Id.
        /// </summary>
        private INPerson _person;
        private bool _isSettingsInitialized;
        /// <summary>
        /// Only one geometry listener is kept: each GeometrySearch call replaces it, and
        /// UpdateGeometrySearchResult reports to the latest one.
        /// </summary>
        private IGeometrySearchListener _geometrySearchListener;
        private bool _isDatabaseIdInitialized;
        /// <summary>
        /// Guid.Empty until UpdateDatabaseInfo runs.
        /// </summary>
        private Guid _databaseId;

        public ProjectionsRepository(
            IDataProvider dataProvider, 
            ISyncStateProvider syncStateProvider,
            IExtensionsService extensionsService,
            LocalStorage.Messages.IMessagesProvider messagesProvider,
            Client.Services.ChangeProcessorService.IChangeProcessorService changeProcessorService)
        {
            _dataProvider = dataProvider;
            _syncStateProvider = syncStateProvider;
            _extensionsService = extensionsService;
            _messagesProvider = messagesProvider;
            // Runs last, after every field is assigned, because it hands this repository to the
            // change processor service, which uses it together with the extensions service to
            // build the processor that Apply relies on.
            _changeProcessor = changeProcessorService.GetChangeProcessor(this, _extensionsService);
        }

        /// <summary>
        /// Subscribers are kept in a weak event store, so registering does not by itself keep the
        /// handler's owner alive.
        /// </summary>
        public event EventHandler Initialized
        {
            add { _initializedEvent.Add(value); }
            remove { _initializedEvent.Remove(value); }
        }

        /// <summary>
        /// Turns true once and stays true; nothing in this class sets it back.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Types are merged into the existing cache, but user states and state machines are
        /// replaced. For example, after snapshots with types {1,2} and then {2,3}, _types holds 1,
        /// 2 and 3, while only the second snapshot's states remain.
        /// </summary>
        public void UpdateMetadata(INMetadata metadata)
        {
            _metadataVersion = metadata.Version;
            foreach (INType type in metadata.Types)
            {
                _types[type.Id] = type;
            }

            _states.Clear();
            _statesById.Clear();
            foreach (INUserState state in metadata.UserStates)
            {
                _states[state.Name] = state;
                _statesById[state.Id] = state;
            }

            _stateMachines.Clear();
            foreach (var machine in metadata.StateMachines)
            {
                _stateMachines[machine.Id] = machine;
            }

            _metadata = metadata;

            _isMetadataInitialized = true;
            UpdateIsInitialized();

            // The notification carries no payload, so listeners read the new data through
            // GetMetadata or the Get* lookups.
            _metadataNotifier.Notify(null);
        }

        /// <summary>
        /// Merges people by id. If the batch contains the current user, UpdatePerson also replaces
        /// _person and sends a single-person notification before the batch notification. An empty
        /// batch still marks the people directory as initialized.
        /// </summary>
        public void UpdatePeople(IEnumerable<INPerson> updated)
        {
            // Turned into a list so that the loop and the notification below use the same items.
            var updatedList = updated.AsList();
            foreach (var person in updatedList)
            {
                _persons[person.Id] = person;
                if (_person != null && _person.Id == person.Id)
                    UpdatePerson(person);
            }
            _isPersonsInitialized = true;
            UpdateIsInitialized();
            _personNotifier.Notify(updatedList);
        }

        /// <summary>
        /// A null person clears _person without setting the flag or notifying. A non-null person
        /// marks the current-user condition as met and sends a one-item notification.
        /// </summary>
        public void UpdatePerson(INPerson person)
        {
            _person = person;

            if (person != null)
            {
                _isPersonInitialized = true;
                UpdateIsInitialized();
                _personNotifier.Notify(new[] { person });
            }
        }

        /// <summary>
        /// Organisation units are added or overwritten by id, never removed. Even an empty batch
        /// counts as the initial load.
        /// </summary>
        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> updated)
        {
            var updatedList = updated.AsList();
            foreach (var organisationUnit in updatedList)
            {
                _organisationUnits[organisationUnit.Id] = organisationUnit;
            }
            _isOrganizationUnitsInitialized = true;
            UpdateIsInitialized();

            _orgUnitNotifier.Notify(updatedList);
        }

        /// <summary>
        /// Forwarded only if AddSearch or ContentSearch has registered a keeper for this definition
        /// id; otherwise the result is ignored.
        /// </summary>
        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            if (_keepers.ContainsKey(searchResult.SearchDefinitionId))
            {
                _keepers[searchResult.SearchDefinitionId].UpdateLocalSearchResult(searchResult);
            }
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            if (_keepers.ContainsKey(searchResult.SearchDefinitionId))
            {
                _keepers[searchResult.SearchDefinitionId].UpdateRemoteSearchResult(searchResult);
            }
        }

        /// <summary>
        /// Goes to the listener of the most recent GeometrySearch; if none has run, the result is
        /// ignored.
        /// </summary>
        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            if (_geometrySearchListener != null)
                _geometrySearchListener.UpdateSearchResult(searchResult.SearchDefinitionId, searchResult.Found);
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

        // Направляется из клиентского IDataProviderListener.UploadProgress
        public event EventHandler<FileOperationProgressEventArgs> UploadProgress;

        /// <summary>
        /// Explicit interface member, so the provider's callback and the public event of the same
        /// name do not clash. With no subscribers nothing is raised.
        /// </summary>
        void IDataProviderListener.UploadProgress(long completed, long total)
        {
            UploadProgress?.Invoke(this, new FileOperationProgressEventArgs(completed, total));
        }

        /// <summary>
        /// Returns one projection per id, in input order. Unknown ids get a new empty PObject, and
        /// all of them go into a single LoadObjects call. For example, ids [A, B] with only A
        /// cached return [A, new B] and load [B]. A duplicate id finds the projection added for its
        /// first occurrence, so it is loaded once and returned twice. Loaded data later reaches the
        /// same PObject through UpdateObjects.
        /// </summary>
        public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Normal)
        {
            var result = new List<PObject>();
            var toLoadList = new List<Guid>();
            foreach (var id in ids)
            {
                PObject projection;
                if (!_projections.TryGetValue(id, out projection))
                {
                    projection = new PObject(id, this);
                    _projections.Add(id, projection);

                    // Request this object from server
                    toLoadList.Add(id);
                }
                result.Add(projection);
            }
            // No provider call when every id was already cached.
            if (toLoadList.Count > 0)
                _dataProvider.LoadObjects(toLoadList, priority);
            return result;
        }

        /// <summary>
        /// Each object is stored first and its projection is then rebuilt with pending local
        /// changes laid over it, so an unconfirmed local edit stays visible even when a newer
        /// server version arrives.
        /// </summary>
        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            var updatedList = updated.AsList();

            foreach (var nObject in updatedList)
            {
                _storedObjects[nObject.Id] = nObject;
                UpdateProjection(GetObjectWithLocalChanges(nObject.Id));
            }
            // One notification for the whole batch, sent after every projection is updated, so
            // listeners never see a half-updated batch.
            _objectsNotifier.Notify(updatedList.Select(o => o.Id));
        }

        /// <summary>
        /// Only projections that already exist are marked. Every id in the batch is still notified,
        /// including ids with no projection.
        /// </summary>
        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            var notExisting = ids.AsList();
            foreach (var id in notExisting)
            {
                PObject pObject;
                if (_projections.TryGetValue(id, out pObject))
                    pObject.SetNonExistent();
            }

            _objectsNotifier.Notify(notExisting);
        }

        /// <summary>
        /// Same pattern as UpdateNonExistentObjects, but each tracked projection is marked as
        /// having no data.
        /// </summary>
        public void NotInCache(System.Collections.Generic.IEnumerable<System.Guid> ids)
        {
            var notInCache = ids.AsList();
            foreach (var id in notInCache)
            {
                PObject pObject;
                if (_projections.TryGetValue(id, out pObject))
                    pObject.SetNoData();
            }

            _objectsNotifier.Notify(notInCache);
        }

        /// <summary>
        /// Reuses the existing PObject when there is one, so callers holding it see the new source.
        /// Apply passes setLoaded false when a projection is refreshed from local edits only.
        /// </summary>
        private void UpdateProjection(INObject source, bool setLoaded = true)
        {
            PObject projection;
            if (_projections.TryGetValue(source.Id, out projection))
            {
                projection.Init(source, setLoaded);
                return;
            }

            projection = new PObject(source.Id, this);
            projection.Init(source, setLoaded);
            _projections.Add(source.Id, projection);
        }

        private void UpdateProjections(IEnumerable<Guid> ids, bool setLoaded = true)
        {
            foreach (var id in ids)
            {
                UpdateProjection(GetObjectWithLocalChanges(id), setLoaded);
            }
        }

        /// <summary>
        /// stored stays null for an object that was never delivered. The resolver indexes
        /// _projections directly, so any related id it is asked for must already have a projection.
        /// </summary>
        private INObject GetObjectWithLocalChanges(Guid id)
        {
            INObject stored;
            _storedObjects.TryGetValue(id, out stored);
            return _localChanges.ApplyChanges(id, stored, objectId => _projections[objectId].Source);
        }

        /// <summary>
        /// Hook for subclasses; it runs at the start of every Apply call, before the change
        /// processor.
        /// </summary>
        protected virtual void BeforeApply()
        {
        }

        /// <summary>
        /// Non-null between BeginApplyChangesTransaction and EndApplyChangesTransaction. While it
        /// is set, Apply adds changes to it instead of sending each changeset separately.
        /// </summary>
        protected TransactionChangeset _transactionChangeset;

        /// <summary>
        /// Needs the current user, since the changeset is created with _person.Id and the current
        /// UTC time.
        /// </summary>
        public void BeginApplyChangesTransaction()
        {
            _transactionChangeset = new TransactionChangeset(_person.Id, DateTime.UtcNow);
        }

        /// <summary>
        /// An open transaction is flushed and closed first unless mergePolicy is Merge, so a
        /// non-merging call always becomes its own changeset. If the processor rejects the changes,
        /// Guid.Empty is returned and nothing is registered. Otherwise the changeset is registered
        /// with the sync state provider and the local changes before projections are rebuilt, so
        /// the rebuild already includes it.
        /// </summary>
        public Guid Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies, string reason, ChangesetDataSource source = ChangesetDataSource.User, MergeChangePolicy mergePolicy = MergeChangePolicy.DoNotMerge, Guid? extensionId = null)
        {
            if (_transactionChangeset != null && mergePolicy != MergeChangePolicy.Merge)
            {
                EndApplyChangesTransaction();
            }

            BeforeApply();

            var inputChanges = changes.AsList();
            var inputBodies = newFileBodies.AsList();
            IReadOnlyList<INChange> outputChanges;
            IReadOnlyList<Guid> outputBodies;

            if (_changeProcessor.ProcessChanges(inputChanges, inputBodies, out outputChanges, out outputBodies) == false)
            {
                return Guid.Empty;
            }

            // Inside a transaction the processed changes are appended, and the identity returned
            // is the transaction changeset's. Otherwise a new changeset gets a fresh id and the
            // current user, reason, source and extension id.
            var changeSet = _transactionChangeset != null ?
                                    _transactionChangeset.AddChanges(outputChanges, outputBodies) :
                    new DChangesetData(Guid.NewGuid(), DateTime.UtcNow, _person.Id, reason, outputChanges.Select(x => x?.Dto), outputBodies, source, extensionId);

            _syncStateProvider.RegisterChangeset(changeSet);
            _localChanges.AddChangeset(changeSet);
            // Projections are rebuilt from each change's New object id, with setLoaded false
            // because the data comes from local edits rather than the provider.
            UpdateProjections(outputChanges.Select(x => x.New.Id), false);
            // Inside a transaction sending waits for EndApplyChangesTransaction; otherwise the
            // changeset goes to the provider immediately.
            if (_transactionChangeset == null)
            {
                _dataProvider.Apply(changeSet);
            }

            return changeSet.Identity;
        }

        /// <summary>
        /// Does nothing when no transaction is open. An empty transaction is discarded without a
        /// provider call, and the field is cleared in either case, so later Apply calls send
        /// directly again.
        /// </summary>
        public void EndApplyChangesTransaction()
        {
            if (_transactionChangeset != null)
            {
                var changeSet = _transactionChangeset.GetChangesetData();
                if (changeSet.Changes.Any())
                {
                    _dataProvider.Apply(changeSet);
                }

                _transactionChangeset = null;
            }
        }

        /// <summary>
        /// Identities not held in _localChanges are ignored. Otherwise the changeset is dropped and
        /// the affected projections are rebuilt from stored objects and the remaining changesets,
        /// and then the change handlers are invoked with the completed changes.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            if (!_localChanges.IsRegistered(identity))
                return;

            var affected = _localChanges.RemoveChangeset(identity).ToList();
            UpdateProjections(affected);
            HandleChangesetSdk(changes);
        }

        public void RemoteChangeCompleted(Guid identity)
        {
        }

        /// <summary>
        /// The sync state provider hears about the error first. Then the changeset is dropped and
        /// the affected projections are rolled back to stored data, and their subscribers are
        /// notified so views show the reverted state.
        /// </summary>
        public void LocalChangeError(Guid identity, Exception exception)
        {
            _syncStateProvider.OnChangesetError(identity, exception);
            
            var affected = _localChanges.RemoveChangeset(identity).ToList();
            UpdateProjections(affected);
            _objectsNotifier.Notify(affected);
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
        }

        /// <summary>
        /// The message is stored locally and broadcast to global message subscribers right away,
        /// without waiting for a server reply.
        /// </summary>
        public void SendMessage(INMessage message)
        {
            _messagesProvider.AddMessage(message);
            _messagesBroadcastNotifier.Notify(new[] { message });
        }

        public void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
        {
            _messagesProvider.LoadMessages(chatId, fromUtc, toUtc, pageSize, listener);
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
        /// Needs the current user, since chats are loaded for CurrentPerson().Id; LoadChat and
        /// LoadPersonalChat below have the same requirement.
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

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener)
        {
            _messagesProvider.LoadChatMembers(chatId, listener);
        }

        public void TypingMessage(Guid chatId)
        {
            _messagesProvider.TypingMessage(chatId);
        }

        public void Subscribe(IListener<INMetadata> listener)
        {
            _metadataNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INMetadata> listener)
        {
            _metadataNotifier.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            _personNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INPerson> listener)
        {
            _personNotifier.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INOrganisationUnit> listener)
        {
            _orgUnitNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INOrganisationUnit> listener)
        {
            _orgUnitNotifier.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INNotification> listener)
        {
            _notificationsNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INNotification> listener)
        {
            _notificationsNotifier.Unsubscribe(listener);
        }

        #region History items
        /// <summary>
        /// An empty id list returns an already completed empty result without calling the provider.
        /// Otherwise the task is registered before the load request is sent, and UpdateHistoryItems
        /// completes it when matching items arrive.
        /// </summary>
        public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
        {
            var idList = ids.AsList();
            if (!idList.Any())
                return Task.FromResult(Enumerable.Empty<INHistoryItem>());

            var task = new HistoryItemTask(idList);
            _historyItemTasks.Add(task);
            _dataProvider.LoadHistoryItems(idList);

            return task.Task;
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            // Every pending task is offered each delivered batch; the tasks that complete are
            // removed, and the rest keep waiting for later batches.
            _historyItemTasks.RemoveWhere(t => t.TryComplete(items));
        }
        #endregion

        public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
        {
            _dataProvider.PublishAutomationEvent(automationEventArgs);
        }

        #region Server commands

        /// <summary>
        /// Each call gets a unique request id, which is how UpdateCommandResult and
        /// UpdateCommandError find the caller's task. The entry is removed from _serverCommands
        /// when its result or error arrives.
        /// </summary>
        public Task<ServerCommandRequestResult> InvokeServerCommand(string commandName, Byte[] data)
        {
            var requestId = Guid.NewGuid();
            var tcs = new TaskCompletionSource<ServerCommandRequestResult>();

            // Registered before the provider is called, so a reply delivered during the call still
            // finds its task.
            _serverCommands[requestId] = tcs;

            _dataProvider.InvokeServerCommand(commandName, requestId, data);

            return tcs.Task;
        }

        #endregion

        public IObjectSecurity GetObjectSecurity()
        {
            return _dataProvider.GetObjectSecurity();
        }

        /// <summary>
        /// Unknown or already finished request ids are ignored. The entry is removed before the
        /// task completes, and the contract result is cast to the SDK enum by its underlying value.
        /// </summary>
        public void UpdateCommandResult(Guid requestId, Byte[] data, Server.Api.Contracts.ServerCommandResult result)
        {
            TaskCompletionSource<ServerCommandRequestResult> tcs;
            if (_serverCommands.TryGetValue(requestId, out tcs))
            {
                _serverCommands.Remove(requestId);
                tcs.SetResult(new ServerCommandRequestResult(data, (SDK.ServerCommandResult)result));
            }
        }

        /// <summary>
        /// Faults the caller's task; ContentSearch and GeometrySearch detect this through
        /// resultTask.Exception.
        /// </summary>
        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            TaskCompletionSource<ServerCommandRequestResult> tcs;
            if (_serverCommands.TryGetValue(requestId, out tcs))
            {
                _serverCommands.Remove(requestId);
                tcs.SetException(exception);
            }
        }

        /// <summary>
        /// Scans every cached projection and notifies the objects whose source Context contains the
        /// given id. No notification is sent when none match.
        /// </summary>
        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            var affected = new List<Guid>();
            foreach (var kvp in _projections)
            {
                if (kvp.Value.Source.Context.Contains(objectId))
                    affected.Add(kvp.Value.Id);
            }
            if(affected.Any())
                _objectsNotifier.Notify(affected);
        }

        /// <summary>
        /// Returns the DOrganisationUnit.Null placeholder rather than null for unknown ids;
        /// GetType, GetUserState, GetStateMachine and GetPerson follow the same pattern with their
        /// own placeholders.
        /// </summary>
        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            INOrganisationUnit value;
            if (!_organisationUnits.TryGetValue(id, out value))
                return DOrganisationUnit.Null;
            return value;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so later updates show through it.
        /// </summary>
        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _organisationUnits;
        }

        /// <summary>
        /// The unit's own person is returned when Person is not -1; the inactive flag is checked
        /// only for deputies. Otherwise the first active deputy wins. For example, Person -1 with
        /// deputies [7, 9], where 7 is inactive, returns person 9. Null is returned when neither
        /// applies.
        /// </summary>
        public INPerson GetPersonOnOrganisationUnit(int id)
        {
            var organisationUnit = GetOrganisationUnit(id);
            if (organisationUnit.Person != -1)
            {
                var person = GetPerson(organisationUnit.Person);
                if (person != null)
                    return person;
            }
            foreach (var vice in organisationUnit.VicePersons)
            {
                var person = GetPerson(vice);
                if (person != null && !person.IsInactive)
                    return person;
            }
            return null;
        }
        
        /// <summary>
        /// Both local and remote settings responses land here. The one PSettings instance is
        /// re-initialized, so references returned earlier see the new values. The notification
        /// carries no payload.
        /// </summary>
        private void UpdateSettings(INSettings settings)
        {
            _settings.Init(settings);
            _isSettingsInitialized = true;
            UpdateIsInitialized();
            _settingsNotifier.Notify(null);
        }

        /// <summary>
        /// A load is requested only while the settings hold no data. The same object is returned at
        /// once and filled in later by UpdateSettings.
        /// </summary>
        public ISettings GetPersonalSettings()
        {
            if (_settings.DataState != DataState.Data)
                _dataProvider.LoadPersonalSettings(Guid.NewGuid());
            return _settings;
        }

        /// <summary>
        /// Always requests a load. Common and personal settings both initialize the same _settings
        /// instance.
        /// </summary>
        public ISettings GetCommonSettings()
        {
            _dataProvider.LoadCommonSettings(Guid.NewGuid());
            return _settings;
        }

        /// <summary>
        /// The keeper is registered before the search starts, so results delivered during the call
        /// are not lost. Reusing a definition id replaces the earlier keeper.
        /// </summary>
        public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            _keepers[searchDefinition.Id] = new SearchResultKeeper(listener);
            _dataProvider.AddSearch(searchDefinition);
        }

        /// <summary>
        /// The provider search is stopped first; after that, results for this id find no keeper and
        /// are ignored.
        /// </summary>
        public void RemoveSearch(Guid searchDefinitionId)
        {
            _dataProvider.RemoveSearch(searchDefinitionId);
            _keepers.Remove(searchDefinitionId);
        }

        public void DraftSearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
        }

        /// <summary>
        /// Shape of the JSON reply to the text search command: the matching object ids and the
        /// total hit count.
        /// </summary>
        class FileContentSearchResult
        {
            public HashSet<Guid> Found { get; set; }
            public int TotalHits { get; set; }
        }

        /// <summary>
        /// A keeper is registered so provider-pushed results for this id are handled. The main
        /// result comes from a server command that receives the search string as UTF-8 and returns
        /// a UTF-8 JSON reply.
        /// </summary>
        public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            _keepers[searchDefinition.Id] = new FileSearchResultsKeeper(listener);

            byte[] searchData = Encoding.UTF8.GetBytes(searchDefinition.Request.SearchString);
            InvokeServerCommand("PilotTextSearch.Search", searchData)
            .ContinueWith(resultTask =>
            {
                if (resultTask.Exception != null)
                {
                    // On any failure, including a server error reply, the listener gets an empty
                    // static result with total -1.
                    listener.UpdateSearchResult(searchDefinition.Id, Array.Empty<Guid>(), -1, SearchResultKind.Static);
                    return;
                }

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<FileContentSearchResult>(System.Text.Encoding.UTF8.GetString(resultTask.Result.Data));
                listener.UpdateSearchResult(searchDefinition.Id, result.Found, result.TotalHits, SearchResultKind.Static);
            });
        }

        /// <summary>
        /// Negative codes that GeometrySearch places in Total of a single result item to signal
        /// failure.
        /// </summary>
        public enum ExternalSearcherErrorCode
        {
            NotResponding = -1,
            InternalError = -2
        }

        /// <summary>
        /// Replaces the current geometry listener. Serializes the search pattern, page settings and
        /// tolerance to JSON and reports one of three outcomes: -1 when the command fails, -2 when
        /// the server answers InternalError, or the mapped items otherwise.
        /// </summary>
        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
            _geometrySearchListener = listener;
            var strRequest = Newtonsoft.Json.JsonConvert.SerializeObject(new SearchPattern(){RaySegments= searchDefinition.SearchPattern, PageSize = searchDefinition.PageSize, AngularTolerance = searchDefinition.AngularTolerance, AllowRotate = searchDefinition.AllowRotate, PageIdx = searchDefinition.PageIndex});
            byte[] dtRequest = Encoding.UTF8.GetBytes(strRequest);
            InvokeServerCommand("PilotDraftSearch.Search", dtRequest)
                .ContinueWith(resultTask =>
                {
                    if (resultTask.Exception != null)
                    {
                        listener.UpdateSearchResult(searchDefinition.Id, new[] { new DGeometrySearchResultInfo() { Total = (int)ExternalSearcherErrorCode.NotResponding } });
                        return;
                    }

                    if (resultTask.Result.Result == SDK.ServerCommandResult.InternalError)
                    {
                        listener.UpdateSearchResult(searchDefinition.Id, new[] { new DGeometrySearchResultInfo() { Total = (int)ExternalSearcherErrorCode.InternalError } });
                        return;
                    }

                    var strResult = System.Text.Encoding.UTF8.GetString(resultTask.Result.Data);
                    var prepareResult = Newtonsoft.Json.JsonConvert.DeserializeObject<DGeometrySearchResultAnswer>(strResult);
                    // Every item gets the reply's overall TotalFound, so a page of 10 out of 40
                    // yields 10 items each with Total 40. Select is lazy, so the mapping runs when
                    // the listener enumerates it.
                    var result = prepareResult.Found.Select(t=> new DGeometrySearchResultInfo()
                    {
                         ThumbName = t.ThumbName,
                         Thumbnail = t.Thumbnail,
                         ObjectId = t.ObjectId,
                         Total = prepareResult.TotalFound,
                         X = t.X,
                         Y = t.Y,
                         LeftUpX = t.LeftUpX,
                         LeftUpY = t.LeftUpY
                    });
                    listener.UpdateSearchResult(searchDefinition.Id, result);
                });
        }

        public void RemoveNotificationFromLocalCache(IEnumerable<Guid> ids)
        {
            _dataProvider.DeleteNotifications(ids);
        }

        public void ClearNotificationsLocalCache()
        {
            _dataProvider.DeleteAllNotifications();
        }

        /// <summary>
        /// Null until the first UpdateMetadata.
        /// </summary>
        public INMetadata GetMetadata()
        {
            return _metadata;
        }

        public long GetMetadataVersion()
        {
            return _metadataVersion;
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _types;
        }

        /// <summary>
        /// Lazy: each id is looked up when the result is enumerated, and unknown ids yield
        /// MType.Null.
        /// </summary>
        public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
        {
            return ids.Select(GetType);
        }

        public INType GetType(int id)
        {
            INType value;
            if (!_types.TryGetValue(id, out value))
                return MType.Null;
            return value;
        }

        /// <summary>
        /// Linear scan with a case-sensitive comparison, unlike GetUserState(string), whose
        /// dictionary ignores case. If two types share a name, the first found in dictionary order
        /// wins.
        /// </summary>
        public INType GetType(string name)
        {
            foreach (var pair in _types)
            {
                if (pair.Value.Name == name)
                    return pair.Value;
            }
            return MType.Null;
        }


        public INUserState GetUserState(string name)
        {
            INUserState state;
            if (!_states.TryGetValue(name, out state))
                return MUserState.Null;
            return state;
        }

        public INUserState GetUserState(Guid id)
        {
            INUserState state;
            if (!_statesById.TryGetValue(id, out state))
                return MUserState.Null;
            return state;
        }

        public INUserStateMachine GetStateMachine(Guid id)
        {
            INUserStateMachine state;
            if (!_stateMachines.TryGetValue(id, out state))
                return MUserStateMachine.Null;
            return state;
        }

        /// <summary>
        /// Live view of the current states, which is replaced wholesale by the next UpdateMetadata.
        /// </summary>
        public IEnumerable<INUserState> GetUserStates()
        {
            return _states.Values;
        }

        /// <summary>
        /// Goes through GetObjects, so an unknown id triggers a load and returns an empty
        /// placeholder.
        /// </summary>
        public IObject GetObject(Guid id)
        {
            return GetObjects(new[] { id }).First();
        }

        public INPerson GetPerson(int id)
        {
            INPerson value;
            if (!_persons.TryGetValue(id, out value))
                return DPerson.Null;
            return value;
        }

        public Guid GetDatabaseId()
        {
            return _databaseId;
        }

        /// <summary>
        /// Null until UpdatePerson has been called with a person.
        /// </summary>
        public INPerson CurrentPerson()
        {
            return _person;
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _persons;
        }

        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            _objectsNotifier.Subscribe(ids, listener);
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            _objectsNotifier.Unsubscribe(ids, listener);
        }

        public void Subscribe(IListener<NRestored> listener)
        {
            _restorerNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<NRestored> listener)
        {
            _restorerNotifier.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INSettings> listener)
        {
            _settingsNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INSettings> listener)
        {
            _settingsNotifier.Unsubscribe(listener);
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
            _messagesBroadcastNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INMessage> listener)
        {
            _messagesBroadcastNotifier.Unsubscribe(listener);
        }

        public void Subscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            _messagesNotifier.Subscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            _messagesNotifier.Unsubscribe(chatId, listener);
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
            _chatsNotifier.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INChatInfo> listener)
        {
            _chatsNotifier.Unsubscribe(listener);
        }

        /// <summary>
        /// Removes listeners from the object, metadata, people, org unit, notification, restore,
        /// settings, chat, chat member, message and typing notifiers. Pending server commands,
        /// history requests and search keepers are not touched.
        /// </summary>
        public void UnsubscribeAll()
        {
            _objectsNotifier.UnsubscribeAll();
            _metadataNotifier.UnsubscribeAll();
            _personNotifier.UnsubscribeAll();
            _orgUnitNotifier.UnsubscribeAll();
            _notificationsNotifier.UnsubscribeAll();
            _restorerNotifier.UnsubscribeAll();
            _settingsNotifier.UnsubscribeAll();
            _chatsNotifier.UnsubscribeAll();
            _chatMembersNotifier.UnsubscribeAll();
            _messagesBroadcastNotifier.UnsubscribeAll();
            _messagesNotifier.UnsubscribeAll();
            _typingNotifier.UnsubscribeAll();
        }

        public void GetAnnotationCorrespondenceHistory(Guid annotationId)
        {
            _dataProvider.LoadCorrespondenceHistoryForAnnotation(annotationId);
        }

        /// <summary>
        /// Wraps the annotation id and correspondence ids in a DTO and hands it to the provider to
        /// insert or replace.
        /// </summary>
        public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> correspondenceIds)
        {
            var changed = new DAnnotationCorrespondenceHistory()
            {
                AnnotationId = annotationId,
                CorrespondenceIds = correspondenceIds
            };
            _dataProvider.InsertOrReplaceCorrespondenceHistoryForAnnotation(changed);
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

        /// <summary>
        /// Only metadata is requested here. The other five startup conditions are met by later
        /// provider callbacks, after which Initialized is raised.
        /// </summary>
        public void Initialize()
        {
            _dataProvider.LoadMetadata();
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            _databaseId = databaseId;
            _isDatabaseIdInitialized = true;
            UpdateIsInitialized();
        }

        /// <summary>
        /// Returns early once initialized, so the event and the flush happen only once. The event
        /// is raised before the buffered notifications are flushed, so handlers that subscribe to
        /// notifications inside Initialized still receive the buffered ones.
        /// </summary>
        private void UpdateIsInitialized()
        {
            if (IsInitialized)
                return;

            if (_isMetadataInitialized && _isPersonsInitialized && _isPersonInitialized
                && _isOrganizationUnitsInitialized && _isDatabaseIdInitialized && _isSettingsInitialized)
            {
                IsInitialized = true;
                _initializedEvent.Raise(this, EventArgs.Empty);
                _notificationsNotifier.Notify(_notifications);
                _notifications.Clear();
            }
        }

        /// <summary>
        /// Notifications arriving before initialization are buffered and flushed by
        /// UpdateIsInitialized; later ones are forwarded immediately.
        /// </summary>
        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            if (!IsInitialized)
            {
                _notifications.AddRange(notifications);
                return;
            }

            _notificationsNotifier.Notify(notifications);
        }
        
        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            // Keyed by ChatId so that only listeners of that chat receive the typing event.
            _typingNotifier.Notify(new[] { new TypingMessageInfo(chatId, personId) }, x => x.ChatId);
        }
        
        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            // The title is computed from the object together with its type and is sent with the
            // output path.
            _restorerNotifier.Notify(new[] { new NRestored(nObject.GetTitle(type), outputPath) });
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            // Uses the SyncState notification type, so listeners can tell this apart from a data
            // change for the same ids.
            _objectsNotifier.Notify(ids, NotificationType.SyncState);
        }

        #region " Requests from services "
        /// <summary>
        /// A new request id maps the later UpdateCleanableFileIds reply back to this listener.
        /// </summary>
        public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
        {
            var requestId = Guid.NewGuid();

            _cleanableFileIdsListeners[requestId] = listener;

            _dataProvider.LoadCleanableFileIds(requestId, rootId);
        }
        #endregion

        #region " Responses from service send from server "
        /// <summary>
        /// The request id is not used; local and remote settings replies go through the same
        /// UpdateSettings path.
        /// </summary>
        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            UpdateSettings(settings);
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            UpdateSettings(settings);
        }

        public void SettingsChangeCompleted(Guid identity)
        {
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            _readHistoryNotifier.Notify(annotationId, history);
        }
        #endregion

        /// <summary>
        /// One-shot: the listener is called once and then removed, and replies for unknown request
        /// ids are ignored.
        /// </summary>
        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            ICleanableFileIdsListener listener;
            if (_cleanableFileIdsListeners.TryGetValue(requestId, out listener))
            {
                listener.UpdateCleanableFileIds(ids);

                _cleanableFileIdsListeners.Remove(requestId);
            }
        }

        /// <summary>
        /// When no change handlers are registered, the changes are never converted. Otherwise they
        /// are converted once to old/new data-object pairs and the same list is passed to every
        /// handler in turn.
        /// </summary>
        private void HandleChangesetSdk(IEnumerable<INChange> changes)
        {
            var eventHandlers = _extensionsService.GetService<IObjectChangeHandler>().ToList();
            if (!eventHandlers.Any())
                return;

            var _changes = changes.Select(c => new DataObjectChange(c.Old.ToDataObject(this), c.New.ToDataObject(this))).ToList();

            foreach (var handler in eventHandlers)
                handler.OnChanged(_changes);
        }

        /// <summary>
        /// Without a requesting listener the chats go to all chat subscribers. A requester gets
        /// only its own reply, with null entries replaced by an empty DChatInfo.
        /// </summary>
        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null)
        {
            if (requestingListener == null)
            {
                _chatsNotifier.Notify(chatInfos);
            }
            else
            {
                var result = chatInfos.Select(x => x ?? new DChatInfo());
                requestingListener.Notify(result, resultKind);
            }
        }

        /// <summary>
        /// Broadcast results are routed per chat by each member's ChatId; a requester receives the
        /// whole batch directly.
        /// </summary>
        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null)
        {
            if (requestingListener == null)
            {
                _chatMembersNotifier.Notify(members, x => x.ChatId, resultKind);
            }
            else
            {
                requestingListener.Notify(members, resultKind);
            }
        }

        /// <summary>
        /// Collects the attachments from each message's text data and sets their AttachedTime to
        /// the message time converted to local time. These attachment objects are modified in
        /// place. A broadcast routes all of them to the single chatId passed in.
        /// </summary>
        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            var attachments = new List<DChatRelation>();
            foreach (var message in messages)
            {
                var messageTyped = message.GetMessageData<DTextMessageData>();
                foreach (var attachment in messageTyped.Attachments)
                {
                    attachment.AttachedTime = message.GetActualDateTime().ToLocalTime();
                    attachments.Add(attachment);
                }
            }
            if (requestingListener == null)
            {
                _attachmentsNotifier.Notify(attachments, relation => chatId);
            }
            else
            {
                requestingListener.Notify(attachments);
            }
        }
        
        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            // Copied once so that both broadcast notifiers receive the same materialized list.
            var messagesSrc = messages.ToList();
            if (requestingListener == null)
            {
                // Broadcasts go both to global message subscribers and to the per-chat subscribers
                // keyed by ChatId.
                _messagesBroadcastNotifier.Notify(messagesSrc);
                _messagesNotifier.Notify(messagesSrc, message => message.ChatId, resultKind);
            }
            else
            {
                requestingListener.Notify(messagesSrc, resultKind);
            }
        }
    }
}
