/*
 * Wraps one ProjectionsRepository so that every call from UI code, data providers and message
 * providers is serialized on one private lock object. Most members go through the Repository
 * property, which throws unless the caller is on the thread given to the constructor. The other
 * members use the field directly and can be called from any thread. These include the Initialized
 * event, listener registration for settings, messages and chats, annotation history, the
 * transaction brackets, settings reads and the callbacks from UpdateLocalSettings onward. Each
 * call holds the lock only while the inner call runs. GetObjectSecurity alone takes no lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// All four listener and repository interfaces are satisfied by forwarding to the same inner
    /// instance. The checked and unchecked paths therefore read and change the same state, and the
    /// shared lock is what keeps them from overlapping.
    /// </summary>
    internal class ProjectionsRepositoryThreadSafe : IProjectionsRepository, IStateDataLoader, IDataProviderListener, IMessagesProviderListener
    {
        /// <summary>
        /// This is captured once and compared with the calling thread on every access through
        /// Repository. If it is not the thread the UI code really runs on, every checked member
        /// throws.
        /// </summary>
        private readonly Thread _uiThread;
        /// <summary>
        /// The single wrapped instance. Members reach it either through the thread-checked
        /// Repository property or straight through this field, and that choice decides which
        /// threads may call them.
        /// </summary>
        private readonly ProjectionsRepository _repository;
        /// <summary>
        /// The lock object is private, so only calls made through this wrapper wait on it. Code
        /// holding the inner repository by another reference is not serialized with these calls.
        /// Monitor locks are reentrant, so a nested call through this wrapper on the same thread
        /// does not deadlock.
        /// </summary>
        private readonly object _lockObject;

        /// <summary>
        /// Thread-guarded access to the inner repository. Every caller reads it inside the lock, so
        /// a wrong-thread call fails before the inner method starts and leaves its state untouched.
        /// </summary>
        private ProjectionsRepository Repository
        {
            get
            {
                // The exception is raised while the caller still holds the lock. The lock
                // statement releases it as the exception propagates, so a rejected call does not
                // block other threads.
                if (!Thread.CurrentThread.Equals(_uiThread))
                {
                    throw new InvalidOperationException("Projection Repository can use only UI Thread");
                }
                return _repository;
            }
        }

        /// <summary>
        /// Neither argument is checked. With a null thread, Equals(null) returns false, so every
        /// checked member throws. With a null repository, the failure shows up at the first
        /// forwarded call instead.
        /// </summary>
        public ProjectionsRepositoryThreadSafe(ProjectionsRepository repository, Thread uiThread)
        {
            _repository = repository;
            _uiThread = uiThread;
            // A fresh object per wrapper: two wrappers around the same repository would not
            // serialize with each other.
            _lockObject = new object();
        }

        /// <summary>
        /// The explicit implementation keeps this progress callback apart from the public
        /// UploadProgress event of the same name. The cast makes sure the inner repository's own
        /// interface implementation receives the numbers. Because it goes through Repository, the
        /// provider must deliver progress on the UI thread or the call throws.
        /// </summary>
        void IDataProviderListener.UploadProgress(long completed, long total)
        {
            lock (_lockObject)
            {
                ((IDataProviderListener)Repository).UploadProgress(completed, total);
            }
        }

        /// <summary>
        /// Handlers are attached through the field, not the checked property, so code on any thread
        /// can wait for initialization. Initialize itself must still run on the UI thread.
        /// </summary>
        public event EventHandler Initialized
        {
            add
            {
                lock (_lockObject)
                {
                    _repository.Initialized += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    _repository.Initialized -= value;
                }
            }
        }

        /// <summary>
        /// Unlike Initialized, attaching or removing an upload-progress handler goes through the
        /// thread check, so it throws off the UI thread.
        /// </summary>
        public event EventHandler<FileOperationProgressEventArgs> UploadProgress
        {
            add
            {
                lock (_lockObject)
                {
                    Repository.UploadProgress += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    Repository.UploadProgress -= value;
                }
            }
        }

        /// <summary>
        /// Readable from any thread. The lock means the flag is not read while another wrapped call
        /// is running on the inner repository.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                lock (_lockObject)
                {
                    return _repository.IsInitialized;
                }
            }
        }

        /// <summary>
        /// The lock is released as soon as the inner call returns. If the returned sequence is
        /// enumerated later by the caller, that enumeration runs outside the lock.
        /// </summary>
        public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Background)
        {
            lock (_lockObject)
            {
                return Repository.GetObjects(ids, priority);
            }
        }

        /// <summary>
        /// Object updates, non-existence notices and cache misses are data-provider callbacks. All
        /// three go through the thread check, so the provider has to deliver them on the UI thread.
        /// </summary>
        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            lock (_lockObject)
            {
                Repository.UpdateObjects(updated);
            }
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
            {
                Repository.UpdateNonExistentObjects(ids);
            }
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
            {
                Repository.NotInCache(ids);
            }
        }

        /// <summary>
        /// This and the following settings, annotation, message, chat-member, typing and chat-info
        /// subscriptions use the field directly. Listeners can therefore be registered and removed
        /// from any thread, still serialized by the lock.
        /// </summary>
        public void Subscribe(IListener<INSettings> listener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INSettings> listener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(listener);
            }
        }

        public void Subscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(annotationId, objectsListener);
            }
        }

        public void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(annotationId, objectsListener);
            }
        }

        public void Subscribe(IListener<INMessage> listener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INMessage> listener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(listener);
            }
        }

        public void Subscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(chatId, listener);
            }
        }

        public void Unsubscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(chatId, listener);
            }
        }

        public void Subscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(chatId, listener);
            }
        }

        public void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(chatId, listener);
            }
        }

        public void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(chatId, listener);
            }
        }

        public void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(chatId, listener);
            }
        }

        public void Subscribe(IListener<INChatInfo> listener)
        {
            lock (_lockObject)
            {
                _repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INChatInfo> listener)
        {
            lock (_lockObject)
            {
                _repository.Unsubscribe(listener);
            }
        }

        /// <summary>
        /// Unchecked, so teardown of all listeners can be done from a background thread without
        /// tripping the UI-thread guard.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (_lockObject)
            {
                _repository.UnsubscribeAll();
            }
        }

        /// <summary>
        /// The three annotation correspondence history calls bypass the thread check. Only the lock
        /// protects them.
        /// </summary>
        public void GetAnnotationCorrespondenceHistory(Guid annotationId)
        {
            lock (_lockObject)
            {
                _repository.GetAnnotationCorrespondenceHistory(annotationId);
            }
        }

        public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds)
        {
            lock (_lockObject)
            {
                _repository.SetAnnotationCorrespondenceHistory(annotationId, historyIds);
            }
        }

        public void DeleteAnnotationCorrespondenceHistory(Guid annotationId)
        {
            lock (_lockObject)
            {
                _repository.DeleteAnnotationCorrespondenceHistory(annotationId);
            }
        }

        /// <summary>
        /// Begin and End are unchecked, while the Apply calls between them are checked. The lock is
        /// not held across the bracket, so other wrapped calls from other threads can run between
        /// Begin and End.
        /// </summary>
        public void BeginApplyChangesTransaction()
        {
            lock (_lockObject)
            {
                _repository.BeginApplyChangesTransaction();
            }
        }

        /// <summary>
        /// With only the first three arguments, for example Apply(changes, bodies, "edit"), the
        /// source defaults to System, the merge policy to ThrowAll and extensionId to null. The
        /// Guid the inner repository returns is passed back unchanged.
        /// </summary>
        public Guid Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies, string reason, ChangesetDataSource source = ChangesetDataSource.System, MergeChangePolicy mergePolicy = MergeChangePolicy.ThrowAll, Guid? extensionId = null)
        {
            lock (_lockObject)
            {
                return Repository.Apply(changes, newFileBodies, reason, source, mergePolicy, extensionId);
            }
        }

        /// <summary>
        /// This closes the bracket opened by BeginApplyChangesTransaction. Like Begin, it is
        /// unchecked and reachable from any thread.
        /// </summary>
        public void EndApplyChangesTransaction()
        {
            lock (_lockObject)
            {
                _repository.EndApplyChangesTransaction();
            }
        }

        /// <summary>
        /// The four change completion and error callbacks go through the thread check, so the
        /// component reporting them must deliver them on the UI thread.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            lock (_lockObject)
            {
                Repository.LocalChangeCompleted(identity, changes);
            }
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            lock (_lockObject)
            {
                Repository.RemoteChangeCompleted(identity);
            }
        }

        public void LocalChangeError(Guid identity, Exception exception)
        {
            lock (_lockObject)
            {
                Repository.LocalChangeError(identity, exception);
            }
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            lock (_lockObject)
            {
                Repository.RemoteChangeError(identity, exception);
            }
        }

        /// <summary>
        /// Metadata, people, organisation unit and search-result updates are all checked, unlike
        /// the settings and chat updates near the end of the class.
        /// </summary>
        public void UpdateMetadata(INMetadata metadata)
        {
            lock (_lockObject)
            {
                Repository.UpdateMetadata(metadata);
            }
        }

        public void UpdatePeople(IEnumerable<INPerson> updated)
        {
            lock (_lockObject)
            {
                Repository.UpdatePeople(updated);
            }
        }

        public void UpdatePerson(INPerson person)
        {
            lock (_lockObject)
            {
                Repository.UpdatePerson(person);
            }
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> updated)
        {
            lock (_lockObject)
            {
                Repository.UpdateOrganisationUnits(updated);
            }
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            lock (_lockObject)
            {
                Repository.UpdateLocalSearchResult(searchResult);
            }
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            lock (_lockObject)
            {
                Repository.UpdateRemoteSearchResult(searchResult);
            }
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            lock (_lockObject)
            {
                Repository.UpdateGeometrySearchResult(searchResult);
            }
        }

        /// <summary>
        /// ChangeSettings uses the field directly, so settings can be changed from any thread while
        /// holding the lock.
        /// </summary>
        public void ChangeSettings(INSettingsChange change)
        {
            lock (_lockObject)
            {
                _repository.ChangeSettings(change);
            }
        }

        public SynchronizationState GetSynchronizationState(Guid id)
        {
            lock (_lockObject)
            {
                return Repository.GetSynchronizationState(id);
            }
        }

        public void Discard(IEnumerable<INObject> change)
        {
            lock (_lockObject)
            {
                Repository.Discard(change);
            }
        }

        public void DiscardChanges(Guid identity)
        {
            lock (_lockObject)
            {
                Repository.DiscardChanges(identity);
            }
        }

        /// <summary>
        /// The listener receives whatever the inner repository reports. Only the registration call
        /// itself runs under the lock and on the UI thread.
        /// </summary>
        public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
        {
            lock (_lockObject)
            {
                Repository.LoadCleanableFileIds(rootId, listener);
            }
        }

        public void SendMessage(INMessage message)
        {
            lock (_lockObject)
            {
                Repository.SendMessage(message);
            }
        }

        /// <summary>
        /// The paging arguments (chat, UTC range, page size) are passed through as given, with no
        /// checks on range order or page size here.
        /// </summary>
        public void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadMessages(chatId, fromUtc, toUtc, pageSize, listener);
            }
        }

        public void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadUnsentMessages(chatId, fromUtc, toUtc, pageSize, listener);
            }
        }

        public void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated)
        {
            lock (_lockObject)
            {
                Repository.LoadChats(next, count, listener, skipObjectRelated);
            }
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadRelatedChats(objectId, type, listener);
            }
        }

        public void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IListener<INChatRelation> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadChatAttachments(chatId, fromUtc, toUtc, pageSize, listener);
            }
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            lock (_lockObject)
            {
                Repository.LoadFirstUnreadMessage(chatId, personId, requestingListener);
            }
        }

        public void LoadChat(Guid chatId, IResultListener<INChatInfo> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadChat(chatId, listener);
            }
        }

        public void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadPersonalChat(personId, listener);
            }
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener)
        {
            lock (_lockObject)
            {
                Repository.LoadChatMembers(chatId, listener);
            }
        }

        public void TypingMessage(Guid chatId)
        {
            lock (_lockObject)
            {
                Repository.TypingMessage(chatId);
            }
        }

        /// <summary>
        /// The lock covers only creating the task. Completion and any await continuation run after
        /// the lock is released, on whatever thread the inner repository's task completes on.
        /// </summary>
        public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
            {
                return Repository.GetHistoryItemsAsync(ids);
            }
        }

        public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
        {
            lock (_lockObject)
            {
                Repository.PublishAutomationEvent(automationEventArgs);
            }
        }

        /// <summary>
        /// As with the history request, only the start of the command is serialized. The data array
        /// is handed over as is.
        /// </summary>
        public Task<ServerCommandRequestResult> InvokeServerCommand(string commandName, byte[] data)
        {
            lock (_lockObject)
            {
                return Repository.InvokeServerCommand(commandName, data);
            }
        }

        /// <summary>
        /// These restore-notification subscriptions go through the checked property, unlike the
        /// settings and chat subscriptions above.
        /// </summary>
        public void Subscribe(IListener<NRestored> listener)
        {
            lock (_lockObject)
            {
                Repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<NRestored> listener)
        {
            lock (_lockObject)
            {
                Repository.Unsubscribe(listener);
            }
        }

        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            lock (_lockObject)
            {
                return Repository.GetOrganisationUnit(id);
            }
        }

        /// <summary>
        /// The dictionary is returned as the inner repository gives it. Reading it after return
        /// happens outside the lock.
        /// </summary>
        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            lock (_lockObject)
            {
                return Repository.GetOrganisationUnits();
            }
        }

        public INPerson GetPersonOnOrganisationUnit(int id)
        {
            lock (_lockObject)
            {
                return Repository.GetPersonOnOrganisationUnit(id);
            }
        }

        /// <summary>
        /// Personal and common settings reads skip the thread check, so background code can read
        /// settings. Each read is still serialized with the other wrapped calls.
        /// </summary>
        public ISettings GetPersonalSettings()
        {
            lock (_lockObject)
            {
                return _repository.GetPersonalSettings();
            }
        }

        public ISettings GetCommonSettings()
        {
            lock (_lockObject)
            {
                return _repository.GetCommonSettings();
            }
        }

        /// <summary>
        /// Adding, removing and running searches are checked. The listener is passed on as given.
        /// </summary>
        public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            lock (_lockObject)
            {
                Repository.AddSearch(searchDefinition, listener);
            }
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            lock (_lockObject)
            {
                Repository.RemoveSearch(searchDefinitionId);
            }
        }

        public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            lock (_lockObject)
            {
                Repository.ContentSearch(searchDefinition, listener);
            }
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
            lock (_lockObject)
            {
                Repository.GeometrySearch(searchDefinition, listener);
            }
        }

        public void RemoveNotificationFromLocalCache(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
            {
                Repository.RemoveNotificationFromLocalCache(ids);
            }
        }

        public void ClearNotificationsLocalCache()
        {
            lock (_lockObject)
            {
                Repository.ClearNotificationsLocalCache();
            }
        }

        public INMetadata GetMetadata()
        {
            lock (_lockObject)
            {
                return Repository.GetMetadata();
            }
        }

        /// <summary>
        /// A single long value read under the lock, so it is not read while another wrapped call is
        /// running on the inner repository.
        /// </summary>
        public long GetMetadataVersion()
        {
            lock (_lockObject)
            {
                return Repository.GetMetadataVersion();
            }
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            lock (_lockObject)
            {
                return Repository.GetTypes();
            }
        }

        public INUserState GetUserState(string name)
        {
            lock (_lockObject)
            {
                return Repository.GetUserState(name);
            }
        }

        public INUserState GetUserState(Guid id)
        {
            lock (_lockObject)
            {
                return Repository.GetUserState(id);
            }
        }

        public INUserStateMachine GetStateMachine(Guid id)
        {
            lock (_lockObject)
            {
                return Repository.GetStateMachine(id);
            }
        }

        public IEnumerable<INUserState> GetUserStates()
        {
            lock (_lockObject)
            {
                return Repository.GetUserStates();
            }
        }

        public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
        {
            lock (_lockObject)
            {
                return Repository.GetTypes(ids);
            }
        }

        /// <summary>
        /// Two GetType overloads look up by number or by name. Both go through the thread check.
        /// </summary>
        public INType GetType(int id)
        {
            lock (_lockObject)
            {
                return Repository.GetType(id);
            }
        }

        public INType GetType(string name)
        {
            lock (_lockObject)
            {
                return Repository.GetType(name);
            }
        }

        public IObject GetObject(Guid id)
        {
            lock (_lockObject)
            {
                return Repository.GetObject(id);
            }
        }

        public INPerson GetPerson(int id)
        {
            lock (_lockObject)
            {
                return Repository.GetPerson(id);
            }
        }

        public Guid GetDatabaseId()
        {
            lock (_lockObject)
            {
                return Repository.GetDatabaseId();
            }
        }

        public INPerson CurrentPerson()
        {
            lock (_lockObject)
            {
                return Repository.CurrentPerson();
            }
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            lock (_lockObject)
            {
                return Repository.GetPeople();
            }
        }

        /// <summary>
        /// Object subscriptions by id are checked, unlike the message and chat subscriptions
        /// earlier that use the field directly.
        /// </summary>
        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            lock (_lockObject)
            {
                Repository.Subscribe(ids, listener);
            }
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            lock (_lockObject)
            {
                Repository.Unsubscribe(ids, listener);
            }
        }

        public void Subscribe(IListener<INMetadata> listener)
        {
            lock (_lockObject)
            {
                Repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INMetadata> listener)
        {
            lock (_lockObject)
            {
                Repository.Unsubscribe(listener);
            }
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            lock (_lockObject)
            {
                Repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INPerson> listener)
        {
            lock (_lockObject)
            {
                Repository.Unsubscribe(listener);
            }
        }

        public void Subscribe(IListener<INOrganisationUnit> listener)
        {
            lock (_lockObject)
            {
                Repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INOrganisationUnit> listener)
        {
            lock (_lockObject)
            {
                Repository.Unsubscribe(listener);
            }
        }

        public void Subscribe(IListener<INNotification> listener)
        {
            lock (_lockObject)
            {
                Repository.Subscribe(listener);
            }
        }

        public void Unsubscribe(IListener<INNotification> listener)
        {
            lock (_lockObject)
            {
                Repository.Unsubscribe(listener);
            }
        }

        /// <summary>
        /// The static extension is called explicitly with the checked property. Off the UI thread,
        /// the throw happens before the extension runs at all.
        /// </summary>
        public void Apply(IEnumerable<INChange> changes)
        {
            lock (_lockObject)
            {
                ProjectionsRepositoryExtensions.Apply(Repository, changes);
            }
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            lock (_lockObject)
            {
                Repository.Apply(updateInfo);
            }
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            lock (_lockObject)
            {
                Repository.Apply(updateInfo);
            }
        }

        /// <summary>
        /// The two-argument form passes ChangesetDataSource.System and null explicitly for the
        /// remaining extension parameters.
        /// </summary>
        public void Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies)
        {
            lock (_lockObject)
            {
                ProjectionsRepositoryExtensions.Apply(Repository, changes, newFileBodies, ChangesetDataSource.System, null);
            }
        }

        /// <summary>
        /// Initialize must run on the UI thread, while Initialized and IsInitialized can be used
        /// from other threads to watch for it.
        /// </summary>
        public void Initialize()
        {
            lock (_lockObject)
            {
                Repository.Initialize();
            }
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            lock (_lockObject)
            {
                Repository.UpdateDatabaseInfo(databaseId);
            }
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            lock (_lockObject)
            {
                Repository.UpdateNotifications(notifications);
            }
        }

        /// <summary>
        /// Typing, attachment, restore and sync-state notifications are checked, so their sources
        /// must call on the UI thread.
        /// </summary>
        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            lock (_lockObject)
            {
                Repository.NotifyTypingMessage(chatId, personId);
            }
        }

        public void UpdateAttachments(List<DMessage> messages, Guid chatId, IListener<INChatRelation> requestingListener)
        {
            lock (_lockObject)
            {
                Repository.UpdateAttachments(messages, chatId, requestingListener);
            }
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            lock (_lockObject)
            {
                Repository.NotifyOfRestoredObject(nObject, type, outputPath);
            }
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            lock (_lockObject)
            {
                Repository.NotifySyncStateChanged(ids);
            }
        }

        /// <summary>
        /// From here to UpdateMessages, the callbacks use the field directly. Providers can deliver
        /// settings, correspondence, cleanable-file, history, command and chat results from any
        /// thread, with only the lock serializing them.
        /// </summary>
        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            lock (_lockObject)
            {
                _repository.UpdateLocalSettings(requestId, settings);
            }
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            lock (_lockObject)
            {
                _repository.UpdateRemoteSettings(requestId, settings);
            }
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            lock (_lockObject)
            {
                _repository.SettingsChangeCompleted(identity);
            }
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            lock (_lockObject)
            {
                _repository.UpdateReadAnnotationCorrespondence(annotationId, history);
            }
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            lock (_lockObject)
            {
                _repository.UpdateCleanableFileIds(requestId, ids);
            }
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            lock (_lockObject)
            {
                _repository.UpdateHistoryItems(items);
            }
        }

        /// <summary>
        /// Command results and errors are unchecked, unlike InvokeServerCommand, which must be
        /// called on the UI thread.
        /// </summary>
        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            lock (_lockObject)
            {
                _repository.UpdateCommandResult(requestId, data, result);
            }
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            lock (_lockObject)
            {
                _repository.UpdateCommandError(requestId, exception);
            }
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            lock (_lockObject)
            {
                _repository.NotifyInheritableAccessChanged(objectId);
            }
        }

        /// <summary>
        /// The requesting listener defaults to null. The same holds for chat members below, while
        /// UpdateMessages requires it to be passed.
        /// </summary>
        public void UpdateChats(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind, IResultListener<INChatInfo> requestingListener = null)
        {
            lock (_lockObject)
            {
                _repository.UpdateChats(chatInfos, resultKind, requestingListener);
            }
        }

        public void UpdateChatMembers(IEnumerable<INChatMember> members, LoadResultKind resultKind, IResultListener<INChatMember> requestingListener = null)
        {
            lock (_lockObject)
            {
                _repository.UpdateChatMembers(members, resultKind, requestingListener);
            }
        }

        public void UpdateMessages(IEnumerable<INMessage> messages, LoadResultKind resultKind, IResultListener<INMessage> requestingListener)
        {
            lock (_lockObject)
            {
                _repository.UpdateMessages(messages, resultKind, requestingListener);
            }
        }

        /// <summary>
        /// This is the only member that takes no lock and has no thread check. It can run at the
        /// same time as a locked call on the same inner repository.
        /// </summary>
        public IObjectSecurity GetObjectSecurity()
        {
            return _repository.GetObjectSecurity();
        }
    }
}
