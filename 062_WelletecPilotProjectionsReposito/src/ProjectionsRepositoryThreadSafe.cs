/*
 * Wraps a ProjectionsRepository so that each IProjectionsRepository member forwards to it while
 * holding one private lock, which serializes calls made from different threads. The inner
 * repository is reached in two ways. The Repository property first checks that the calling
 * thread's managed id equals the id given to the constructor, and throws InvalidOperationException
 * if not. Direct use of the _repository field skips that check. So members written with Repository
 * work only on that one thread, while members written with _repository (settings, chat
 * subscriptions and server result callbacks among them) accept any thread; CurrentPerson and
 * GetObjectSecurity take neither the lock nor the check.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository.Data;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Holds no state beyond the inner repository, the owning thread id and the lock; all behavior
    /// comes from forwarding, so a new IProjectionsRepository member needs a forwarder here and a
    /// deliberate choice between Repository and _repository.
    /// </summary>
    public class ProjectionsRepositoryThreadSafe : IProjectionsRepository
    {
        /// <summary>
        /// The id that Repository compares against Thread.CurrentThread.ManagedThreadId; it is
        /// readonly and set once, so the owning thread cannot change for the life of this wrapper.
        /// </summary>
        private readonly int _threadId;
        /// <summary>
        /// The wrapped instance; reading this field directly bypasses the thread check, so every
        /// direct use below can be reached from any thread and is serialized by the lock alone.
        /// </summary>
        private readonly ProjectionsRepository _repository;
        /// <summary>
        /// Created per wrapper, so two wrappers around the same ProjectionsRepository would not
        /// exclude each other, and calls made on the inner repository without going through this
        /// wrapper are not covered by it.
        /// </summary>
        private readonly object _lockObject;

        /// <summary>
        /// Guards the members that must run on the owning thread. Each forwarder evaluates this
        /// property inside its lock block, so a call from the wrong thread first waits for the lock
        /// and only then throws; the lock statement still releases the lock on the exception.
        /// </summary>
        private ProjectionsRepository Repository
        {
            get
            {
                // Example: a wrapper built with threadId 1 and called from a worker whose
                // ManagedThreadId is 7 throws before any inner member runs; a call from thread 1
                // gets the instance.
                if (Thread.CurrentThread.ManagedThreadId != _threadId)
                {
                    throw new InvalidOperationException("Projection Repository can use only UI Thread");
                }
                return _repository;
            }
        }

        /// <summary>
        /// Stores both arguments as given with no null check on repository; a null would only
        /// surface at the first forwarded call.
        /// </summary>
        public ProjectionsRepositoryThreadSafe(ProjectionsRepository repository, int threadId)
        {
            _repository = repository;
            _threadId = threadId;
            _lockObject = new object();
        }

        /// <summary>
        /// Both accessors use _repository, so Initialized handlers can be attached and detached
        /// from any thread; the lock keeps the registration from overlapping another forwarded
        /// call.
        /// </summary>
        public event EventHandler Initialized
        {
            add
            {
                lock (_lockObject)
                    _repository.Initialized += value;
            }
            remove
            {
                lock (_lockObject)
                    _repository.Initialized -= value;
            }
        }

        /// <summary>
        /// Unlike Initialized, both accessors go through Repository, so attaching or detaching an
        /// UploadProgress handler off the owning thread throws InvalidOperationException after the
        /// lock is taken.
        /// </summary>
        public event EventHandler<FileOperationProgressEventArgs> UploadProgress
        {
            add
            {
                lock (_lockObject)
                    Repository.UploadProgress += value;
            }
            remove
            {
                lock (_lockObject)
                    Repository.UploadProgress -= value;
            }
        }

        /// <summary>
        /// Explicit implementation, reachable only through an IDataProviderListener reference. The
        /// cast sends the call to the inner repository's IDataProviderListener.UploadProgress
        /// method rather than to the UploadProgress event that has the same name.
        /// </summary>
        void IDataProviderListener.UploadProgress(long completed, long total)
        {
            lock (_lockObject)
                ((IDataProviderListener) Repository).UploadProgress(completed, total);
        }

        /// <summary>
        /// Readable from any thread because it uses _repository; the lock guards only this read,
        /// and nothing keeps the state fixed between this check and the caller's next call.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                lock (_lockObject)
                    return _repository.IsInitialized;
            }
        }

        /// <summary>
        /// The lock covers only the inner call; if that call returns a lazily evaluated sequence,
        /// the caller enumerates it after the lock has been released.
        /// </summary>
        public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Visible)
        {
            lock (_lockObject)
                return Repository.GetObjects(ids, priority);
        }

        /// <summary>
        /// Goes through Repository, so object updates arriving on a background thread throw here
        /// unless they are first moved to the owning thread.
        /// </summary>
        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            lock (_lockObject)
                Repository.UpdateObjects(updated);
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
                Repository.UpdateNonExistentObjects(ids);
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
                Repository.NotInCache(ids);
        }

        /// <summary>
        /// From here through DeleteAnnotationCorrespondenceHistory every member forwards through
        /// _repository, so subscribing and unsubscribing listeners for settings, annotations,
        /// messages, chat members, typing and online state is allowed from any thread.
        /// </summary>
        public void Subscribe(IListener<INSettings> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INSettings> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(listener);
        }

        public void Subscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            lock (_lockObject)
                _repository.Subscribe(annotationId, objectsListener);
        }

        public void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(annotationId, objectsListener);
        }

        public void Subscribe(IListener<INMessage> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INMessage> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(listener);
        }

        public void Subscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(chatId, listener);
        }

        public void Subscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(chatId, listener);
        }

        public void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(chatId, listener);
        }

        public void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(chatId, listener);
        }

        public void Subscribe(IListener<PersonOnlineStateInfo> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<PersonOnlineStateInfo> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INChatInfo> listener)
        {
            lock (_lockObject)
                _repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INChatInfo> listener)
        {
            lock (_lockObject)
                _repository.Unsubscribe(listener);
        }

        /// <summary>
        /// Runs under the same lock as Subscribe and Unsubscribe, so it cannot interleave with a
        /// registration running on another thread.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (_lockObject)
                _repository.UnsubscribeAll();
        }

        public void GetAnnotationCorrespondenceHistory(Guid annotationId)
        {
            lock (_lockObject)
                _repository.GetAnnotationCorrespondenceHistory(annotationId);
        }

        public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds)
        {
            lock (_lockObject)
                _repository.SetAnnotationCorrespondenceHistory(annotationId, historyIds);
        }

        public void DeleteAnnotationCorrespondenceHistory(Guid annotationId)
        {
            lock (_lockObject)
                _repository.DeleteAnnotationCorrespondenceHistory(annotationId);
        }
        /// <summary>
        /// Begin and End use _repository and accept any thread, but Apply uses Repository and needs
        /// the owning thread. Each of the three takes the lock separately, so calls from other
        /// threads can run between Begin, Apply and End.
        /// </summary>
        public void BeginApplyChangesTransaction()
        {
            lock (_lockObject)
                _repository.BeginApplyChangesTransaction();
        }

        /// <summary>
        /// Returns the Guid produced by the inner Apply. The optional arguments default to a
        /// local-storage source, an unspecified merge policy and no extension id, and they are
        /// passed through unchanged.
        /// </summary>
        public Guid Apply(IEnumerable<INChange> changes, string reason, ChangesetDataSource source = ChangesetDataSource.LocalStorage, MergeChangePolicy mergePolicy = MergeChangePolicy.NotSpecified, Guid? extensionId = null)
        {
            lock (_lockObject)
                return Repository.Apply(changes, reason, source, mergePolicy, extensionId);
        }

        public void EndApplyChangesTransaction()
        {
            lock (_lockObject)
                _repository.EndApplyChangesTransaction();
        }

        /// <summary>
        /// The completion, error, metadata, people, organisation-unit and search-result updates
        /// from here to UpdateGeometrySearchResult all go through Repository, so each throws unless
        /// it is called on the owning thread.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            lock (_lockObject)
                Repository.LocalChangeCompleted(identity, changes);
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            lock (_lockObject)
                Repository.RemoteChangeCompleted(identity);
        }

        public void LocalChangeError(Guid identity, Exception exception)
        {
            lock (_lockObject)
                Repository.LocalChangeError(identity, exception);
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            lock (_lockObject)
                Repository.RemoteChangeError(identity, exception);
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            lock (_lockObject)
                Repository.UpdateMetadata(metadata);
        }

        public void UpdatePeople(IEnumerable<INPerson> updated)
        {
            lock (_lockObject)
                Repository.UpdatePeople(updated);
        }

        public void UpdatePerson(INPerson person)
        {
            lock (_lockObject)
                Repository.UpdatePerson(person);
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> updated)
        {
            lock (_lockObject)
                Repository.UpdateOrganisationUnits(updated);
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            lock (_lockObject)
                Repository.UpdateLocalSearchResult(searchResult);
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            lock (_lockObject)
                Repository.UpdateRemoteSearchResult(searchResult);
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            lock (_lockObject)
                Repository.UpdateGeometrySearchResult(searchResult);
        }

        /// <summary>
        /// Uses _repository, so a settings change can be requested from any thread, unlike the
        /// change and discard members around it.
        /// </summary>
        public void ChangeSettings(INSettingsChange change)
        {
            lock (_lockObject)
                _repository.ChangeSettings(change);
        }

        /// <summary>
        /// The lock is held only while the state is read; the returned SynchronizationState is what
        /// the inner repository reported at that moment.
        /// </summary>
        public SynchronizationState GetSynchronizationState(Guid id)
        {
            lock (_lockObject)
                return Repository.GetSynchronizationState(id);
        }

        public void Discard(IEnumerable<INObject> change)
        {
            lock (_lockObject)
                Repository.Discard(change);
        }

        public void DiscardChanges(Guid identity)
        {
            lock (_lockObject)
                Repository.DiscardChanges(identity);
        }

        public void RetryChanges(RetryChange retry)
        {
            lock (_lockObject)
                Repository.RetryChanges(retry);
        }

        public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
        {
            lock (_lockObject)
                Repository.LoadCleanableFileIds(rootId, listener);
        }

        public void SendMessage(INMessage message)
        {
            lock (_lockObject)
                Repository.SendMessage(message);
        }

        /// <summary>
        /// The three DateTime bounds and pageSize are passed in this order without any check here,
        /// so an empty range or a non-positive page size reaches the inner repository as given.
        /// </summary>
        public void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtcLocal, DateTime toUtcServer, int pageSize, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
                Repository.LoadMessages(chatId, fromUtc, toUtcLocal, toUtcServer, pageSize, listener);
        }

        /// <summary>
        /// The lock is released as soon as the inner method returns its Task, so any part of the
        /// load that finishes later runs outside the lock, and awaiting the task does not hold it.
        /// The same applies to every Task-returning member below.
        /// </summary>
        public Task<List<INMessage>> LoadMessagesAsync(Guid chatId, DateTime fromUtc, DateTime toUtcServer, int pageSize)
        {
            lock (_lockObject)
                return Repository.LoadMessagesAsync(chatId, fromUtc, toUtcServer, pageSize);
        }

        public Task<List<INChatMember>> LoadMembersAsync(Guid chatId, DateTime fromUtc)
        {
            lock (_lockObject)
                return Repository.LoadMembersAsync(chatId, fromUtc);
        }

        /// <summary>
        /// Listener-based loads hand the listener to the inner repository, which decides when
        /// results arrive. If it invokes the listener synchronously on the same thread and the
        /// listener calls back into this wrapper, the lock is re-entered without blocking, because
        /// Monitor locks are reentrant.
        /// </summary>
        public void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize,
            IResultListener<INMessage> listener)
        {
            lock (_lockObject)
                Repository.LoadUnsentMessages(chatId, fromUtc, toUtc, pageSize, listener);
        }

        public void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated)
        {
            lock (_lockObject)
                Repository.LoadChats(next, count, listener, skipObjectRelated);
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener)
        {
            lock (_lockObject)
                Repository.LoadRelatedChats(objectId, type, listener);
        }

        public void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize,
            IListener<INChatRelation> listener)
        {
            lock (_lockObject)
                Repository.LoadChatAttachments(chatId, fromUtc, toUtc, pageSize, listener);
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            lock (_lockObject)
                Repository.LoadFirstUnreadMessage(chatId, personId, requestingListener);
        }

        public void LoadChat(Guid chatId, IResultListener<INChatInfo> listener)
        {
            lock (_lockObject)
                Repository.LoadChat(chatId, listener);
        }

        public Task<INChatInfo> LoadChatAsync(Guid id)
        {
            lock (_lockObject)
                return Repository.LoadChatAsync(id);
        }

        public void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener)
        {
            lock (_lockObject)
                Repository.LoadPersonalChat(personId, listener);
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener)
        {
            lock (_lockObject)
                Repository.LoadChatMembers(chatId, listener);
        }

        public void TypingMessage(Guid chatId)
        {
            lock (_lockObject)
                Repository.TypingMessage(chatId);
        }

        public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
                return Repository.GetHistoryItemsAsync(ids);
        }

        public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
        {
            lock (_lockObject)
                Repository.PublishAutomationEvent(automationEventArgs);
        }

        /// <summary>
        /// The lock covers only starting the command; waiting for the PServerCommandRequestResult
        /// happens outside it.
        /// </summary>
        public Task<PServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data)
        {
            lock (_lockObject)
                return Repository.InvokeServerCommandAsync(commandName, data);
        }

        /// <summary>
        /// The generic argument and the untyped listener are passed through without any check here;
        /// matching the listener against T is left to the inner repository.
        /// </summary>
        public void SubscribeCustomNotifications<T>(string name, object listener)
        {
            lock (_lockObject)
                Repository.SubscribeCustomNotifications<T>(name, listener);
        }

        public void UnsubscribeCustomNotifications<T>(string name, object listener)
        {
            lock (_lockObject)
                Repository.UnsubscribeCustomNotifications<T>(name, listener);
        }

        /// <summary>
        /// The proxy is returned exactly as the inner repository produced it, after the lock has
        /// been released.
        /// </summary>
        public T CreateCustomNotificationProxy<T>(string name) where T : class
        {
            lock (_lockObject)
                return Repository.CreateCustomNotificationProxy<T>(name);
        }

        public Task CreateExternalTaskAsync(INExternalTask task)
        {
            lock (_lockObject)
                return Repository.CreateExternalTaskAsync(task);
        }

        public Task CancelTaskAsync(Guid id)
        {
            lock (_lockObject)
                return Repository.CancelTaskAsync(id);
        }

        /// <summary>
        /// NRestored subscriptions, unlike the listener subscriptions near the top of the class, go
        /// through Repository and need the owning thread.
        /// </summary>
        public void Subscribe(IListener<NRestored> listener)
        {
            lock (_lockObject)
                Repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<NRestored> listener)
        {
            lock (_lockObject)
                Repository.Unsubscribe(listener);
        }

        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            lock (_lockObject)
                return Repository.GetOrganisationUnit(id);
        }

        /// <summary>
        /// Only the dictionary reference is obtained under the lock; reading its entries afterwards
        /// happens outside the lock, as with the other collection-returning getters here.
        /// </summary>
        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            lock (_lockObject)
                return Repository.GetOrganisationUnits();
        }

        public INPerson GetPersonOnOrganisationUnit(int id, PersonOnPositionKind kind)
        {
            lock (_lockObject)
                return Repository.GetPersonOnOrganisationUnit(id, kind);
        }

        /// <summary>
        /// Personal and common settings are read through _repository, so unlike the
        /// organisation-unit and type getters around them they are available from any thread.
        /// </summary>
        public ISettings GetPersonalSettings()
        {
            lock (_lockObject)
                return _repository.GetPersonalSettings();
        }

        public ISettings GetCommonSettings()
        {
            lock (_lockObject)
                return _repository.GetCommonSettings();
        }

        public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            lock (_lockObject)
                Repository.AddSearch(searchDefinition, listener);
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            lock (_lockObject)
                Repository.RemoveSearch(searchDefinitionId);
        }

        public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            lock (_lockObject)
                Repository.ContentSearch(searchDefinition, listener);
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
            lock (_lockObject)
                Repository.GeometrySearch(searchDefinition, listener);
        }

        public void RemoveNotificationFromLocalCache(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
                Repository.RemoveNotificationFromLocalCache(ids);
        }

        public void ClearNotificationsLocalCache()
        {
            lock (_lockObject)
                Repository.ClearNotificationsLocalCache();
        }

        public INMetadata GetMetadata()
        {
            lock (_lockObject)
                return Repository.GetMetadata();
        }

        public long GetMetadataVersion()
        {
            lock (_lockObject)
                return Repository.GetMetadataVersion();
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            lock (_lockObject)
                return Repository.GetTypes();
        }

        public INUserState GetUserState(string name)
        {
            lock (_lockObject)
                return Repository.GetUserState(name);
        }

        public INUserState GetUserState(Guid id)
        {
            lock (_lockObject)
                return Repository.GetUserState(id);
        }

        public INUserStateMachine GetStateMachine(Guid id)
        {
            lock (_lockObject)
                return Repository.GetStateMachine(id);
        }

        public IReadOnlyCollection<INUserState> GetUserStates()
        {
            lock (_lockObject)
                return Repository.GetUserStates();
        }

        public void UpdateObjects(IDataProviderListener listener)
        {
            lock (_lockObject)
                Repository.UpdateObjects(listener);
        }

        public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
        {
            lock (_lockObject)
                return Repository.GetTypes(ids);
        }

        /// <summary>
        /// The GetType overloads take an argument, so they do not replace object.GetType(); a call
        /// with no arguments still returns the runtime type of this wrapper.
        /// </summary>
        public INType GetType(int id)
        {
            lock (_lockObject)
                return Repository.GetType(id);
        }

        public INType GetType(string name)
        {
            lock (_lockObject)
                return Repository.GetType(name);
        }

        public IObject GetObject(Guid id)
        {
            lock (_lockObject)
                return Repository.GetObject(id);
        }

        public INPerson GetPerson(int id)
        {
            lock (_lockObject)
                return Repository.GetPerson(id);
        }

        public Guid GetDatabaseId()
        {
            lock (_lockObject)
                return Repository.GetDatabaseId();
        }
        

        /// <summary>
        /// Takes no lock and skips the thread check by calling _repository directly, so it can run
        /// on any thread while a locked call is in progress on another.
        /// </summary>
        public INPerson CurrentPerson()
        {
            return _repository.CurrentPerson();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            lock (_lockObject)
                return Repository.GetPeople();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeopleByPositions()
        {
            lock (_lockObject)
                return Repository.GetPeopleByPositions();
        }

        /// <summary>
        /// Object subscriptions go through Repository and must be made on the owning thread, and so
        /// must the metadata, person, organisation-unit and notification subscriptions that follow.
        /// The settings and chat subscriptions earlier accept any thread.
        /// </summary>
        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            lock (_lockObject)
                Repository.Subscribe(ids, listener);
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            lock (_lockObject)
                Repository.Unsubscribe(ids, listener);
        }

        public void Subscribe(IListener<INMetadata> listener)
        {
            lock (_lockObject)
                Repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INMetadata> listener)
        {
            lock (_lockObject)
                Repository.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            lock (_lockObject)
                Repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INPerson> listener)
        {
            lock (_lockObject)
                Repository.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INOrganisationUnit> listener)
        {
            lock (_lockObject)
                Repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INOrganisationUnit> listener)
        {
            lock (_lockObject)
                Repository.Unsubscribe(listener);
        }

        public void Subscribe(IListener<INNotification> listener)
        {
            lock (_lockObject)
                Repository.Subscribe(listener);
        }

        public void Unsubscribe(IListener<INNotification> listener)
        {
            lock (_lockObject)
                Repository.Unsubscribe(listener);
        }

        /// <summary>
        /// The person and organisation-unit update-info overloads go through Repository and
        /// therefore need the owning thread.
        /// </summary>
        public void Apply(DPersonUpdateInfo updateInfo)
        {
            lock (_lockObject)
                Repository.Apply(updateInfo);
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            lock (_lockObject)
                Repository.Apply(updateInfo);
        }

        /// <summary>
        /// Forwards to a three-argument inner Apply with ChangesetDataSource.LocalStorage and null,
        /// not to the five-argument Apply above, so no reason, merge policy or extension id is
        /// supplied from here.
        /// </summary>
        public void Apply(IEnumerable<INChange> changes)
        {
            lock (_lockObject)
                Repository.Apply(changes, ChangesetDataSource.LocalStorage, null);
        }

        /// <summary>
        /// Goes through Repository, so initialization must run on the owning thread, while
        /// IsInitialized and the Initialized event can be used from any thread.
        /// </summary>
        public void Initialize()
        {
            lock (_lockObject)
                Repository.Initialize();
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            lock (_lockObject)
                Repository.UpdateDatabaseInfo(databaseId);
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            lock (_lockObject)
                Repository.UpdateNotifications(notifications);
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            lock (_lockObject)
                Repository.NotifyTypingMessage(chatId, personId);
        }

        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            lock (_lockObject)
                Repository.UpdateAttachments(messages, chatId, requestingListener);
        }

        public void NotifyPersonOnline(int personId)
        {
            lock (_lockObject)
                Repository.NotifyPersonOnline(personId);
        }

        public void NotifyPersonOffline(int personId)
        {
            lock (_lockObject)
                Repository.NotifyPersonOffline(personId);
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            lock (_lockObject)
                Repository.NotifyOfRestoredObject(nObject, type, outputPath);
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
                Repository.NotifySyncStateChanged(ids);
        }

        /// <summary>
        /// From UpdateLocalSettings to UpdateMessages each member forwards through _repository.
        /// These settings, correspondence, file-id, history, command-result, custom-notification
        /// and chat-result updates can therefore be delivered from any thread, with the lock as the
        /// only serialization.
        /// </summary>
        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            lock (_lockObject)
                _repository.UpdateLocalSettings(requestId, settings);
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            lock (_lockObject)
                _repository.UpdateRemoteSettings(requestId, settings);
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            lock (_lockObject)
                _repository.SettingsChangeCompleted(identity);
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            lock (_lockObject)
                _repository.UpdateReadAnnotationCorrespondence(annotationId, history);
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            lock (_lockObject)
                _repository.UpdateCleanableFileIds(requestId, ids);
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            lock (_lockObject)
                _repository.UpdateHistoryItems(items);
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            lock (_lockObject)
                _repository.UpdateCommandResult(requestId, data, result);
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            lock (_lockObject)
                _repository.UpdateCommandError(requestId, exception);
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            lock (_lockObject)
                _repository.NotifyInheritableAccessChanged(objectId);
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            lock (_lockObject)
                _repository.NotifyCustomNotification(name, data);
        }

        /// <summary>
        /// requestingListener defaults to null, and that null is passed through as is; how the
        /// inner repository treats a missing listener is decided there.
        /// </summary>
        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null)
        {
            lock (_lockObject)
                _repository.UpdateChats(chatInfos, resultKind, requestingListener);
        }

        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null)
        {
            lock (_lockObject)
                _repository.UpdateChatMembers(members, resultKind, requestingListener);
        }

        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            lock (_lockObject)
                _repository.UpdateMessages(messages, resultKind, requestingListener);
        }

        /// <summary>
        /// Like CurrentPerson, this takes no lock and skips the thread check, and returns the inner
        /// repository's object security on any thread.
        /// </summary>
        public IObjectSecurity GetObjectSecurity()
        {
            return _repository.GetObjectSecurity();
        }

        /// <summary>
        /// Uses _repository, so an online check can be requested from any thread, while
        /// NotifyPersonOnline and NotifyPersonOffline above require the owning thread.
        /// </summary>
        public void CheckIsOnline(int personId)
        {
            lock (_lockObject)
                _repository.CheckIsOnline(personId);
        }

        /// <summary>
        /// Returns a collection reference obtained under the lock; reading it happens after the
        /// lock has been released.
        /// </summary>
        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            lock (_lockObject)
                return _repository.GetSubscribers(obj);
        }

        /// <summary>
        /// skipObjectRelated defaults to true here, whereas the listener-based LoadChats has no
        /// default and makes the caller choose.
        /// </summary>
        public Task<List<INChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true)
        {
            lock (_lockObject)
                return Repository.LoadChatsAsync(next, count, skipObjectRelated);
        }

        /// <summary>
        /// Goes through _repository, so a message search can be started from any thread, unlike
        /// LoadMessages and the other chat loads, which require the owning thread.
        /// </summary>
        public void SearchMessages(DMessageSearchDefinition searchDefinition,
            IResultListenerNonCollection<MessageSearchResult> listener,
            MessageSearchKind searchKind)
        {
            lock (_lockObject)
                _repository.SearchMessages(searchDefinition, listener, searchKind);
        }
    }
}
