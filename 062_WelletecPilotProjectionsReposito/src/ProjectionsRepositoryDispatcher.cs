/*
 * Routes each call of the projections repository interface to one of several repository
 * containers, each pairing a repository with a dispatcher bound to one thread. Most members wrap
 * their call in a lambda and pass it to Execute, or to Return when a value is needed. Execute runs
 * the lambda at once on the repository whose dispatcher thread is the calling thread; otherwise it
 * marshals it through the first container's dispatcher onto that container's thread.
 * IsInitialized, CurrentPerson and GetObjectSecurity skip this routing and read the first
 * container directly. The only shared state is the container list, whose first entry acts as the
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using ChangesetDataSource = Welletec.Pilot.DataClasses.ChangesetDataSource;

namespace Welletec.Pilot.ProjectionsRepository
{
  /// <summary>
  /// Implements both interfaces over the same routing and holds no lock or cache of its own, so any
  /// concurrency rules come from the containers' dispatchers.
  /// </summary>
  public class ProjectionsRepositoryDispatcher : IProjectionsRepository, IStateDataLoader
  {
    /// <summary>
    /// Order matters: index 0 is the fallback for calls from threads that belong to no container,
    /// and the source of IsInitialized, CurrentPerson and GetObjectSecurity. The list must hold at
    /// least one entry before any routed member runs from a non-container thread.
    /// </summary>
    private readonly IReadOnlyList<IRepositoryContainer> _repositoryContainers;

    public ProjectionsRepositoryDispatcher(IReadOnlyList<IRepositoryContainer> repositoryContainers)
    {
      // The reference is stored as given, so lookups see the caller's list. A null list makes the
      // first LINQ lookup throw ArgumentNullException.
      _repositoryContainers = repositoryContainers;
    }

    /// <summary>
    /// Reads the default container on the calling thread without going through its dispatcher. A
    /// caller on another container's thread still gets the default repository's flag, not its own.
    /// </summary>
    public bool IsInitialized => GetDefaultContainer().Repository.IsInitialized;
    /// <summary>
    /// The handler is attached to exactly one repository, the one Execute picks for the calling
    /// thread. Removal must come from the same thread context to detach it: the same container's
    /// thread, or any non-container thread for the default.
    /// </summary>
    public event EventHandler Initialized
    {
      add { Execute(repository => repository.Initialized += value); }
      remove { Execute(repository => repository.Initialized -= value); }
    }

    /// <summary>
    /// Same single-repository rule as Initialized: progress is reported only by the repository that
    /// was selected when the handler was added.
    /// </summary>
    public event EventHandler<LocalStorage.FileOperationProgressEventArgs> UploadProgress
    {
      add { Execute(repository => repository.UploadProgress += value); }
      remove { Execute(repository => repository.UploadProgress -= value); }
    }

    /// <summary>
    /// Initializes only the repository selected for the calling thread; the other containers'
    /// repositories are not touched by this call.
    /// </summary>
    public void Initialize()
    {
      Execute(repository => repository.Initialize());
    }

    /// <summary>
    /// Lookups like this go through Return. The result comes from the calling thread's own
    /// repository when it has one, otherwise from the default repository on the default
    /// dispatcher's thread. The ids sequence is passed on unchanged, so a lazy sequence is
    /// enumerated wherever the repository reads it.
    /// </summary>
    public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
    {
      return Return(repository => repository.GetTypes(ids));
    }

    public INType GetType(int id)
    {
      return Return(repository => repository.GetType(id));
    }

    public INType GetType(string name)
    {
      return Return(repository => repository.GetType(name));
    }

    public INMetadata GetMetadata()
    {
      return Return(repository => repository.GetMetadata());
    }

    public long GetMetadataVersion()
    {
      return Return(repository => repository.GetMetadataVersion());
    }

    public IReadOnlyDictionary<int, INType> GetTypes()
    {
      return Return(repository => repository.GetTypes());
    }

    public INUserState GetUserState(string name)
    {
      return Return(repository => repository.GetUserState(name));
    }

    public INUserState GetUserState(Guid id)
    {
      return Return(repository => repository.GetUserState(id));
    }

    public INUserStateMachine GetStateMachine(Guid id)
    {
      return Return(repository => repository.GetStateMachine(id));
    }

    public IEnumerable<INUserState> GetUserStates()
    {
      return Return(repository => repository.GetUserStates());
    }

    public IReadOnlyDictionary<Guid, INUserState> GetUserStatesById()
    {
      return Return(repository => repository.GetUserStatesById());
    }

    public IObject GetObject(Guid id)
    {
      return Return(repository => repository.GetObject(id));
    }

    public IObject GetCachedObject(Guid id)
    {
      return Return(repository => repository.GetCachedObject(id));
    }

    public IList<IObject> GetCachedObjects(IEnumerable<Guid> ids)
    {
      return Return(repository => repository.GetCachedObjects(ids));
    }

    public INPerson GetPerson(int id)
    {
      return Return(repository => repository.GetPerson(id));
    }

    public Guid GetDatabaseId()
    {
      return Return(repository => repository.GetDatabaseId());
    }

    public IReadOnlyDictionary<int, INPerson> GetPeople()
    {
      return Return(repository => repository.GetPeople());
    }

    public IReadOnlyDictionary<int, INPerson> GetPeopleByPositions()
    {
      return Return(repository => repository.GetPeopleByPositions());
    }

    /// <summary>
    /// Like IsInitialized, this bypasses Execute and calls the default repository on the caller's
    /// thread, whichever container that thread belongs to.
    /// </summary>
    public INPerson CurrentPerson()
    {
      return GetDefaultContainer().Repository.CurrentPerson();
    }

    /// <summary>
    /// The optional listener and priority are forwarded explicitly. The repository therefore
    /// receives this method's defaults (null, Normal) rather than any defaults of its own.
    /// </summary>
    public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, IObjectsListener listener = null, LocalStorage.OperationPriority priority = LocalStorage.OperationPriority.Normal)
    {
      return Return(repository => repository.GetObjects(ids, listener, priority));
    }

    public INOrganisationUnit GetOrganisationUnit(int id)
    {
      return Return(repository => repository.GetOrganisationUnit(id));
    }

    public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
    {
      return Return(repository => repository.GetOrganisationUnits());
    }

    public INPerson GetPersonOnOrganisationUnit(int id, PersonOnPositionKind kind)
    {
      return Return(repository => repository.GetPersonOnOrganisationUnit(id, kind));
    }

    public ISettings GetPersonalSettings()
    {
      return Return(repository => repository.GetPersonalSettings());
    }

    public ISettings GetCommonSettings()
    {
      return Return(repository => repository.GetCommonSettings());
    }

    /// <summary>
    /// A search added here lives only in the selected repository. A later RemoveSearch for the same
    /// definition must come from the same thread context to reach it.
    /// </summary>
    public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
    {
      Execute(repository => repository.AddSearch(searchDefinition, listener));
    }

    public void SearchCachedChats(IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> listener)
    {
      Execute(repository => repository.SearchCachedChats(titleWords, personIds, skipObjectRelated, listener));
    }

    public void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<Welletec.Pilot.LocalStorage.Messages.MessageSearchResult> listener, Welletec.Pilot.LocalStorage.Messages.MessageSearchKind searchKind)
    {
      Execute(repository => repository.SearchMessages(searchDefinition, listener, searchKind));
    }

    public void RemoveSearch(Guid searchDefinitionId)
    {
      Execute(repository => repository.RemoveSearch(searchDefinitionId));
    }

    public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
    {
      Execute(repository => repository.ContentSearch(searchDefinition, listener));
    }

    public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
    {
      Execute(repository => repository.GeometrySearch(searchDefinition, listener));
    }

    public void RemoveNotificationFromLocalCache(IEnumerable<Guid> id)
    {
      Execute(repository => repository.RemoveNotificationFromLocalCache(id));
    }

    public void ClearNotificationsLocalCache()
    {
      Execute(repository => repository.ClearNotificationsLocalCache());
    }

    /// <summary>
    /// Subscriptions follow the same rule as events: each Subscribe and its matching Unsubscribe
    /// must be called from the same thread context, or the Unsubscribe reaches a different
    /// repository.
    /// </summary>
    public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
    {
      Execute(repository => repository.Subscribe(ids, listener));
    }

    public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
    {
      Execute(repository => repository.Unsubscribe(ids, listener));
    }

    public void Subscribe(IListener<INPerson> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INPerson> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(IListener<INOrganisationUnit> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INOrganisationUnit> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(IListener<INMetadata> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INMetadata> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(IListener<INNotification> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INNotification> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(IListener<NRestored> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<NRestored> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(IListener<INSettings> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INSettings> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(Guid annotationId, IListener<Guid> objectsListener)
    {
      Execute(repository => repository.Subscribe(annotationId, objectsListener));
    }

    public void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener)
    {
      Execute(repository => repository.Unsubscribe(annotationId, objectsListener));
    }

    public void Subscribe(IListener<INMessage> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INMessage> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(Guid chatId, IResultListener<INMessage> listener)
    {
      Execute(repository => repository.Subscribe(chatId, listener));
    }

    public void Unsubscribe(Guid chatId, IResultListener<INMessage> listener)
    {
      Execute(repository => repository.Unsubscribe(chatId, listener));
    }

    public void Subscribe(Guid chatId, IResultListener<INChatMember> listener)
    {
      Execute(repository => repository.Subscribe(chatId, listener));
    }

    public void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener)
    {
      Execute(repository => repository.Unsubscribe(chatId, listener));
    }

    public void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener)
    {
      Execute(repository => repository.Subscribe(chatId, listener));
    }

    public void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener)
    {
      Execute(repository => repository.Unsubscribe(chatId, listener));
    }

    public void Subscribe(IListener<Data.PersonOnlineStateInfo> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<Data.PersonOnlineStateInfo> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    public void Subscribe(IListener<INChatInfo> listener)
    {
      Execute(repository => repository.Subscribe(listener));
    }

    public void Unsubscribe(IListener<INChatInfo> listener)
    {
      Execute(repository => repository.Unsubscribe(listener));
    }

    /// <summary>
    /// Clears subscriptions of the selected repository only; listeners registered from other
    /// containers' threads stay in place.
    /// </summary>
    public void UnsubscribeAll()
    {
      Execute(repository => repository.UnsubscribeAll());
    }

    public void GetAnnotationCorrespondenceHistory(Guid annotationId)
    {
      Execute(repository => repository.GetAnnotationCorrespondenceHistory(annotationId));
    }

    public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds)
    {
      Execute(repository => repository.SetAnnotationCorrespondenceHistory(annotationId, historyIds));
    }

    public void DeleteAnnotationCorrespondenceHistory(Guid annotationId)
    {
      Execute(repository => repository.DeleteAnnotationCorrespondenceHistory(annotationId));
    }

    /// <summary>
    /// Captures the repository's return value in a local from inside the lambda, as Return does.
    /// Guid.Empty is only the placeholder until the lambda assigns the real id, and the value is
    /// read after Execute returns.
    /// </summary>
    public Guid Apply(IEnumerable<INChange> changes, string reason, ChangesetDataSource source = ChangesetDataSource.Native, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny, Guid? extensionId = null)
    {
      Guid result = Guid.Empty;
      Execute(repository => result = repository.Apply(changes, reason, source, mergePolicy, extensionId));
      return result;
    }

    public void Apply(IEnumerable<INChange> changes)
    {
      Execute(repository => repository.Apply(changes));
    }

    public void Apply(DPersonUpdateInfo updateInfo)
    {
      Execute(repository => repository.Apply(updateInfo));
    }

    public void Apply(DOrganisationUnitUpdateInfo updateInfo)
    {
      Execute(repository => repository.Apply(updateInfo));
    }

    public void ChangeSettings(INSettingsChange change)
    {
      Execute(repository => repository.ChangeSettings(change));
    }

    public LocalStorage.SynchronizationState GetSynchronizationState(Guid id)
    {
      return Return(repository => repository.GetSynchronizationState(id));
    }

    public void Discard(IEnumerable<INObject> change)
    {
      Execute(repository => repository.Discard(change));
    }

    public void DiscardChanges(Guid identity)
    {
      Execute(repository => repository.DiscardChanges(identity));
    }

    public void RetryChanges(LocalStorage.RetryChange retry)
    {
      Execute(repository => repository.RetryChanges(retry));
    }

    public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
    {
      Execute(repository => repository.LoadCleanableFileIds(rootId, listener));
    }

    public void SendMessage(INMessage message)
    {
      Execute(repository => repository.SendMessage(message));
    }

    public void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtcLocal, DateTime toUtcServer, int pageSize, IResultListener<INMessage> listener)
    {
      Execute(repository => repository.LoadMessages(chatId, fromUtc, toUtcLocal, toUtcServer, pageSize, listener));
    }

    /// <summary>
    /// The Task is created by the repository on whichever thread Execute chose and is returned
    /// unchanged. Awaiting it happens on the caller's side, outside the dispatcher call.
    /// </summary>
    public Task<List<INMessage>> LoadMessagesAsync(Guid chatId, DateTime fromUtc, DateTime toUtcServer, int pageSize)
    {
      return Return(repository => repository.LoadMessagesAsync(chatId, fromUtc, toUtcServer, pageSize));
    }

    public Task<List<INChatMember>> LoadMembersAsync(Guid chatId, DateTime fromUtc)
    {
      return Return(repository => repository.LoadMembersAsync(chatId, fromUtc));
    }

    public void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener)
    {
      Execute(repository => repository.LoadUnsentMessages(chatId, fromUtc, toUtc, pageSize, listener));
    }

    public void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated)
    {
      Execute(repository => repository.LoadChats(next, count, listener, skipObjectRelated));
    }

    public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener)
    {
      Execute(repository => repository.LoadRelatedChats(objectId, type, listener));
    }

    public void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IListener<INChatRelation> listener)
    {
      Execute(repository => repository.LoadChatAttachments(chatId, fromUtc, toUtc, pageSize, listener));
    }

    public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
    {
      Execute(repository => repository.LoadFirstUnreadMessage(chatId, personId, requestingListener));
    }

    public void LoadChat(Guid chatId, IResultListener<INChatInfo> listener)
    {
      Execute(repository => repository.LoadChat(chatId, listener));
    }

    public Task<INChatInfo> LoadChatAsync(Guid id)
    {
      return Return(repository => repository.LoadChatAsync(id));
    }

    public void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener)
    {
      Execute(repository => repository.LoadPersonalChat(personId, listener));
    }

    public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener)
    {
      Execute(repository => repository.LoadChatMembers(chatId, listener));
    }

    public void TypingMessage(Guid chatId)
    {
      Execute(repository => repository.TypingMessage(chatId));
    }

    public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
    {
      return Return(repository => repository.GetHistoryItemsAsync(ids));
    }

    public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
    {
      Execute(repository => repository.PublishAutomationEvent(automationEventArgs));
    }

    public Task<PServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data)
    {
      return Return(repository => repository.InvokeServerCommandAsync(commandName, data));
    }

    /// <summary>
    /// Forwarded with the same type argument, name and listener object to the selected repository,
    /// so UnsubscribeCustomNotifications must use the same T, name and thread context.
    /// </summary>
    public void SubscribeCustomNotifications<T>(string name, object listener)
    {
      Execute(repository => repository.SubscribeCustomNotifications<T>(name, listener));
    }

    public void UnsubscribeCustomNotifications<T>(string name, object listener)
    {
      Execute(repository => repository.UnsubscribeCustomNotifications<T>(name, listener));
    }

    public T CreateCustomNotificationProxy<T>(string name) where T : class
    {
      return Return(repository => repository.CreateCustomNotificationProxy<T>(name));
    }

    public Task CreateExternalTaskAsync(INExternalTask task)
    {
      return Return(repository => repository.CreateExternalTaskAsync(task));
    }

    public Task CancelTaskAsync(Guid id)
    {
      return Return(repository => repository.CancelTaskAsync(id));
    }

    /// <summary>
    /// Like CurrentPerson, this bypasses Execute and asks the default repository directly on the
    /// calling thread.
    /// </summary>
    public IObjectSecurity GetObjectSecurity()
    {
      return GetDefaultContainer().Repository.GetObjectSecurity();
    }

    public void CheckIsOnline(int personId)
    {
      Execute(repository => repository.CheckIsOnline(personId));
    }

    public IReadOnlyCollection<int> GetSubscribers(INObject obj)
    {
      return Return(repository => repository.GetSubscribers(obj));
    }

    public Task<List<INChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true)
    {
      return Return(repository => repository.LoadChatsAsync(next, count, skipObjectRelated));
    }

    /// <summary>
    /// Disposes only the repository Execute selects for the calling thread, and only if it
    /// implements IDisposable. The containers and their dispatchers are not disposed here.
    /// </summary>
    public void Dispose()
    {
      Execute(repository =>
      {
        if (repository is IDisposable disposable)
          disposable.Dispose();
      });
    }

    /// <summary>
    /// Turns a value-returning call into an action for Execute by writing into a captured local.
    /// The value is read right after Execute returns, so this relies on the delegate having run by
    /// then. The direct path guarantees that; the marshalled path relies on Dispatcher.Invoke
    /// finishing the delegate before it returns. Being virtual, a subclass can change how results
    /// are obtained.
    /// </summary>
    protected virtual T Return<T>(Func<IProjectionsRepository, T> func)
    {
      var result = default(T);
      Execute(repository => result = func(repository));
      return result;
    }

    /// <summary>
    /// Picks the repository by thread identity. Example: container A has dispatcher thread 5 and B
    /// has thread 9. A call on thread 9 runs synchronously on B's repository. A call on thread 12
    /// is handed to A's dispatcher and runs on thread 5 against A's repository.
    /// </summary>
    protected virtual void Execute(Action<IProjectionsRepository> action)
    {
      // FirstOrDefault returns the first match, so if two containers report the same ThreadId the
      // earlier one wins. It returns null when the calling thread belongs to no container.
      var container = _repositoryContainers.FirstOrDefault(x => x.Dispatcher.ThreadId == Thread.CurrentThread.ManagedThreadId);
      if (container != null)
      {
        // Runs inline, because the current thread already is this repository's dispatcher thread.
        action(container.Repository);
        return;
      }

      // Non-container threads always fall back to index 0, never to any other container.
      var defaultContainer = GetDefaultContainer();
      // The lambda uses defaultContainer, the same container whose dispatcher it is queued on, so
      // repository and thread stay paired.
      defaultContainer.Dispatcher.Invoke(() => action(defaultContainer.Repository));
    }

    /// <summary>
    /// First throws InvalidOperationException on an empty list. Every call from a non-container
    /// thread, and the three direct readers, fail at this point when no containers were supplied.
    /// </summary>
    private IRepositoryContainer GetDefaultContainer()
    {
      return _repositoryContainers.First();
    }
  }
}
