/*
 * Forwards every call on an IProjectionsRepository to a wrapped repository so that the call runs
 * on the thread owned by an IContextThreadDispatcher. Each method and event accessor wraps its
 * forwarding call in a lambda and hands it to Execute. Execute runs the lambda at once when the
 * caller is already on the dispatcher's thread, and otherwise passes it to the dispatcher's
 * Invoke. Members that return a value go through Return, which stores the lambda's result in a
 * local and hands it back once Execute finishes. IsInitialized and GetObjectSecurity do not go
 * through Execute and reach the wrapped repository on the caller's own thread.
 */
namespace Welletec.Pilot.ClientCore
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Welletec.Pilot.AutomationScripts;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataModifier;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.SDK;

    /// <summary>
    /// The class only routes calls to the right thread. Results, listener callbacks and raised
    /// events come from the wrapped repository unchanged, and this class does not move them to
    /// another thread.
    /// </summary>
    public class ProjectionsRepositoryDispatcher : IProjectionsRepository, IStateDataLoader
    {
        /// <summary>
        /// The repository that does the real work. Apart from IsInitialized and GetObjectSecurity,
        /// it is only reached from inside lambdas passed to Execute.
        /// </summary>
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Supplies the ThreadId that Execute compares against and the Invoke used for calls from
        /// other threads. It is protected so that overrides of Execute or Return in derived classes
        /// can use the same dispatcher.
        /// </summary>
        protected readonly IContextThreadDispatcher _dispatcher;

        public ProjectionsRepositoryDispatcher(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Read directly on the caller's thread, unlike the other members, so it can be read from
        /// any thread without waiting for the dispatcher.
        /// </summary>
        public bool IsInitialized => _repository.IsInitialized;

        /// <summary>
        /// Adding or removing a handler is marshalled like any other call, so the wrapped
        /// repository's handler list only changes on the dispatcher thread. The handlers themselves
        /// are still invoked by the wrapped repository on whatever thread it raises the event.
        /// </summary>
        public event EventHandler Initialized
        {
            add => Execute(() => _repository.Initialized += value);
            remove => Execute(() => _repository.Initialized -= value);
        }

        /// <summary>
        /// Uses the same marshalled add and remove as Initialized. The progress arguments reach
        /// handlers on the thread where the wrapped repository raises them.
        /// </summary>
        public event EventHandler<FileOperationProgressEventArgs> UploadProgress
        {
            add => Execute(() => _repository.UploadProgress += value);
            remove => Execute(() => _repository.UploadProgress -= value);
        }

        public void Initialize()
        {
            // Runs through Execute, the same path used to attach Initialized handlers. When both
            // calls come from one thread and Invoke blocks, a handler added before this call is
            // attached before initialization starts.
            Execute(() => _repository.Initialize());
        }

        /// <summary>
        /// Only the call itself is marshalled. If the wrapped repository returns a lazily evaluated
        /// sequence, enumerating it later runs on the caller's thread, not the dispatcher's.
        /// </summary>
        public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
        {
            return Return(() => _repository.GetTypes(ids));
        }

        public INType GetType(int id)
        {
            return Return(() => _repository.GetType(id));
        }

        public INType GetType(string name)
        {
            return Return(() => _repository.GetType(name));
        }

        public INMetadata GetMetadata()
        {
            return Return(() => _repository.GetMetadata());
        }

        public long GetMetadataVersion()
        {
            return Return(() => _repository.GetMetadataVersion());
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return Return(() => _repository.GetTypes());
        }

        public INUserState GetUserState(string name)
        {
            return Return(() => _repository.GetUserState(name));
        }

        public INUserState GetUserState(Guid id)
        {
            return Return(() => _repository.GetUserState(id));
        }

        public INUserStateMachine GetStateMachine(Guid id)
        {
            return Return(() => _repository.GetStateMachine(id));
        }

        public IEnumerable<INUserState> GetUserStates()
        {
            return Return(() => _repository.GetUserStates());
        }

        public IObject GetObject(Guid id)
        {
            return Return(() => _repository.GetObject(id));
        }

        public INPerson GetPerson(int id)
        {
            return Return(() => _repository.GetPerson(id));
        }

        public Guid GetDatabaseId()
        {
            return Return(() => _repository.GetDatabaseId());
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return Return(() => _repository.GetPeople());
        }

        public INPerson CurrentPerson()
        {
            return Return(() => _repository.CurrentPerson());
        }

        /// <summary>
        /// The priority, which defaults to Normal, is passed through unchanged. The same
        /// lazy-sequence caveat as GetTypes(ids) applies to the returned objects.
        /// </summary>
        public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Normal)
        {
            return Return(() => _repository.GetObjects(ids, priority));
        }

        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            return Return(() => _repository.GetOrganisationUnit(id));
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return Return(() => _repository.GetOrganisationUnits());
        }

        public INPerson GetPersonOnOrganisationUnit(int id)
        {
            return Return(() => _repository.GetPersonOnOrganisationUnit(id));
        }

        public ISettings GetPersonalSettings()
        {
            return Return(() => _repository.GetPersonalSettings());
        }

        public ISettings GetCommonSettings()
        {
            return Return(() => _repository.GetCommonSettings());
        }

        /// <summary>
        /// The listener is handed to the wrapped repository as given. Any results it receives
        /// arrive on the thread the wrapped repository uses, not on the dispatcher thread by way of
        /// this class.
        /// </summary>
        public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            Execute(() => _repository.AddSearch(searchDefinition, listener));
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            Execute(() => _repository.RemoveSearch(searchDefinitionId));
        }

        public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            Execute(() => _repository.ContentSearch(searchDefinition, listener));
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
            Execute(() => _repository.GeometrySearch(searchDefinition, listener));
        }

        public void RemoveNotificationFromLocalCache(IEnumerable<Guid> id)
        {
            Execute(() => _repository.RemoveNotificationFromLocalCache(id));
        }

        public void ClearNotificationsLocalCache()
        {
            Execute(() => _repository.ClearNotificationsLocalCache());
        }

        /// <summary>
        /// Each Subscribe and Unsubscribe overload in this group is marshalled separately. A pair
        /// made from different threads is ordered only by how the dispatcher handles the two calls.
        /// </summary>
        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            Execute(() => _repository.Subscribe(ids, listener));
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            Execute(() => _repository.Unsubscribe(ids, listener));
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INPerson> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INOrganisationUnit> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INOrganisationUnit> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INMetadata> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INMetadata> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INNotification> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INNotification> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<NRestored> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<NRestored> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INSettings> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INSettings> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            Execute(() => _repository.Subscribe(annotationId, objectsListener));
        }

        public void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            Execute(() => _repository.Unsubscribe(annotationId, objectsListener));
        }

        public void Subscribe(IListener<INMessage> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INMessage> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            Execute(() => _repository.Subscribe(chatId, listener));
        }

        public void Unsubscribe(Guid chatId, IResultListener<INMessage> listener)
        {
            Execute(() => _repository.Unsubscribe(chatId, listener));
        }

        public void Subscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            Execute(() => _repository.Subscribe(chatId, listener));
        }

        public void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener)
        {
            Execute(() => _repository.Unsubscribe(chatId, listener));
        }

        public void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            Execute(() => _repository.Subscribe(chatId, listener));
        }

        public void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener)
        {
            Execute(() => _repository.Unsubscribe(chatId, listener));
        }

        public void Subscribe(IListener<INChatInfo> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INChatInfo> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void UnsubscribeAll()
        {
            Execute(() => _repository.UnsubscribeAll());
        }

        public void GetAnnotationCorrespondenceHistory(Guid annotationId)
        {
            Execute(() => _repository.GetAnnotationCorrespondenceHistory(annotationId));
        }

        public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds)
        {
            Execute(() => _repository.SetAnnotationCorrespondenceHistory(annotationId, historyIds));
        }

        public void DeleteAnnotationCorrespondenceHistory(Guid annotationId)
        {
            Execute(() => _repository.DeleteAnnotationCorrespondenceHistory(annotationId));
        }

        /// <summary>
        /// Begin, each Apply and End are each dispatched as their own call. This wrapper does not
        /// keep the dispatcher thread reserved between them, so it adds no grouping beyond what the
        /// wrapped repository provides.
        /// </summary>
        public void BeginApplyChangesTransaction()
        {
            Execute(() => _repository.BeginApplyChangesTransaction());
        }

        /// <summary>
        /// Captures the result inline instead of calling Return, with the same effect. The optional
        /// arguments are forwarded as given, so by default source is UserInput, mergePolicy is
        /// NotMerge and extensionId is null. If the action has not run when Execute returns, the
        /// caller gets Guid.Empty.
        /// </summary>
        public Guid Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies, string reason, ChangesetDataSource source = ChangesetDataSource.UserInput, MergeChangePolicy mergePolicy = MergeChangePolicy.NotMerge, Guid? extensionId = null)
        {
            Guid result = Guid.Empty;
            Execute(() => result = _repository.Apply(changes, newFileBodies, reason, source, mergePolicy, extensionId));
            return result;
        }

        public void EndApplyChangesTransaction()
        {
            Execute(() => _repository.EndApplyChangesTransaction());
        }

        public void Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies)
        {
            Execute(() => _repository.Apply(changes, newFileBodies));
        }

        public void Apply(IEnumerable<INChange> changes)
        {
            Execute(() => _repository.Apply(changes));
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            Execute(() => _repository.Apply(updateInfo));
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            Execute(() => _repository.Apply(updateInfo));
        }

        public void ChangeSettings(INSettingsChange change)
        {
            Execute(() => _repository.ChangeSettings(change));
        }

        public SynchronizationState GetSynchronizationState(Guid id)
        {
            return Return(() => _repository.GetSynchronizationState(id));
        }

        /// <summary>
        /// Discard takes the objects themselves, while DiscardChanges takes a single identity. Both
        /// are forwarded unchanged.
        /// </summary>
        public void Discard(IEnumerable<INObject> change)
        {
            Execute(() => _repository.Discard(change));
        }

        public void DiscardChanges(Guid identity)
        {
            Execute(() => _repository.DiscardChanges(identity));
        }

        public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
        {
            Execute(() => _repository.LoadCleanableFileIds(rootId, listener));
        }

        public void SendMessage(INMessage message)
        {
            Execute(() => _repository.SendMessage(message));
        }

        public void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
        {
            Execute(() => _repository.LoadMessages(chatId, fromUtc, toUtc, pageSize, listener));
        }

        public void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
        {
            Execute(() => _repository.LoadUnsentMessages(chatId, fromUtc, toUtc, pageSize, listener));
        }

        public void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated)
        {
            Execute(() => _repository.LoadChats(next, count, listener, skipObjectRelated));
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener)
        {
            Execute(() => _repository.LoadRelatedChats(objectId, type, listener));
        }

        public void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IListener<INChatRelation> listener)
        {
            Execute(() => _repository.LoadChatAttachments(chatId, fromUtc, toUtc, pageSize, listener));
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            Execute(() => _repository.LoadFirstUnreadMessage(chatId, personId, requestingListener));
        }

        public void LoadChat(Guid chatId, IResultListener<INChatInfo> listener)
        {
            Execute(() => _repository.LoadChat(chatId, listener));
        }

        public void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener)
        {
            Execute(() => _repository.LoadPersonalChat(personId, listener));
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener)
        {
            Execute(() => _repository.LoadChatMembers(chatId, listener));
        }

        public void TypingMessage(Guid chatId)
        {
            Execute(() => _repository.TypingMessage(chatId));
        }

        /// <summary>
        /// Only the call that creates the task runs on the dispatcher thread. Awaiting the returned
        /// task and its continuations happens wherever the caller awaits it.
        /// </summary>
        public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
        {
            return Return(() => _repository.GetHistoryItemsAsync(ids));
        }

        public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
        {
            Execute(() => _repository.PublishAutomationEvent(automationEventArgs));
        }

        /// <summary>
        /// As with GetHistoryItemsAsync, only the start of the command is marshalled and the task
        /// is returned unawaited. ServerCommandCallService later blocks on this task.
        /// </summary>
        public Task<ServerCommandRequestResult> InvokeServerCommand(string commandName, byte[] data)
        {
            return Return(() => _repository.InvokeServerCommand(commandName, data));
        }

        /// <summary>
        /// The listener is typed as object and passed straight through. The generic argument T is
        /// forwarded so the wrapped repository picks the notification type.
        /// </summary>
        public void SubscribeCustomNotifications<T>(string name, object listener)
        {
            Execute(() => _repository.SubscribeCustomNotifications<T>(name, listener));
        }

        public void UnsubscribeCustomNotifications<T>(string name, object listener)
        {
            Execute(() => _repository.UnsubscribeCustomNotifications<T>(name, listener));
        }

        /// <summary>
        /// The proxy is created on the dispatcher thread through Return. Calls made later through
        /// the proxy are not marshalled by this class.
        /// </summary>
        public T CreateCustomNotificationProxy<T>(string name) where T : class
        {
            return Return(() => _repository.CreateCustomNotificationProxy<T>(name));
        }

        /// <summary>
        /// Not marshalled: the wrapped repository is called directly on the caller's thread, so
        /// whatever it returns is obtained outside the dispatcher.
        /// </summary>
        public IObjectSecurity GetObjectSecurity()
        {
            return _repository.GetObjectSecurity();
        }

        /// <summary>
        /// Writes the function's result into a local from inside the action and returns that local
        /// after Execute. For example, GetMetadataVersion called on the dispatcher thread runs the
        /// function inline and returns its long. From another thread, the value is whatever was
        /// stored when Invoke returned, which is default(T), 0 for a long, if the action had not
        /// run by then. The method is virtual, so a derived class can change how values are brought
        /// back.
        /// </summary>
        protected virtual T Return<T>(Func<T> func)
        {
            T result = default(T);
            Execute(() => result = func());
            return result;
        }

        /// <summary>
        /// The single point where every marshalled member chooses between running inline and going
        /// through Invoke. Overriding it changes the threading of all of them at once. When the
        /// action runs inline, any exception it throws goes straight to the caller; when it goes
        /// through Invoke, what the caller sees depends on the dispatcher.
        /// </summary>
        protected virtual void Execute(Action action)
        {
            // Comparing managed thread IDs means a call made from the dispatcher thread, including
            // one made from inside another dispatched action, runs immediately instead of being
            // handed to Invoke again.
            if (Thread.CurrentThread.ManagedThreadId == _dispatcher.ThreadId)
                action();
            else
                _dispatcher.Invoke(action);
        }
    }
}
