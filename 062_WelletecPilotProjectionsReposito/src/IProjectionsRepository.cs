/*
 * Central contract of the client-side repository. It covers metadata and types, objects, people
 * and org units, settings, searches, subscriptions, applying and discarding changes, chats and
 * messages, history, automation events, and server commands. Callers check IsInitialized or wait
 * for the Initialized event, and Initialize starts setup. Reads come as synchronous lookups, as
 * listener-based loads and as Task-returning async calls. Most subscriptions are paired
 * Subscribe/Unsubscribe overloads chosen by listener type, with a single UnsubscribeAll beside
 * them.
 */
using System;
using Welletec.Pilot.LocalStorage;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository.Data;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Derives from IStateDataLoader, so every repository also offers that loader's members.
    /// </summary>
    public interface IProjectionsRepository : IStateDataLoader
    {
        bool IsInitialized { get; }
        event EventHandler Initialized;
        event EventHandler<FileOperationProgressEventArgs> UploadProgress;
        /// <summary>
        /// Initialize is paired with IsInitialized and the Initialized event, so a caller that
        /// finds IsInitialized false can handle the event instead of polling.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Types are keyed by int id. GetTypes(ids) returns a subset, GetTypes() returns the whole
        /// id-to-type map, and GetType(string) looks a type up by name.
        /// </summary>
        IEnumerable<INType> GetTypes(IEnumerable<int> ids);
        INType GetType(int id);
        INType GetType(string name);
        INMetadata GetMetadata();
        /// <summary>
        /// The version is a long, so callers can compare metadata versions without fetching the
        /// whole metadata.
        /// </summary>
        long GetMetadataVersion();
        IReadOnlyDictionary<int, INType> GetTypes();
        IEnumerable<INUserState> GetUserStates();
        /// <summary>
        /// User states are offered both as a sequence and as a map keyed by Guid.
        /// </summary>
        IReadOnlyDictionary<Guid, INUserState> GetUserStatesById();

        IObject GetObject(Guid id);
        IObject GetCachedObject(Guid id);
        IList<IObject> GetCachedObjects(IEnumerable<Guid> ids);

        INPerson GetPerson(int id);
        Guid GetDatabaseId();
        IReadOnlyDictionary<int, INPerson> GetPeople();
        IReadOnlyDictionary<int, INPerson> GetPeopleByPositions();
        INPerson CurrentPerson();
        /// <summary>
        /// The listener is optional and null by default, and the priority defaults to
        /// OperationPriority.Normal.
        /// </summary>
        IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, IObjectsListener listener = null, OperationPriority priority = OperationPriority.Normal);
        INOrganisationUnit GetOrganisationUnit(int id);
        IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits();
        /// <summary>
        /// kind defaults to PersonOnPositionKind.Main, so a call without it asks for the Main kind
        /// of holder of that org unit.
        /// </summary>
        INPerson GetPersonOnOrganisationUnit(int id, PersonOnPositionKind kind = PersonOnPositionKind.Main);

        ISettings GetPersonalSettings();
        ISettings GetCommonSettings();

        /// <summary>
        /// AddSearch registers a definition with a listener, while RemoveSearch takes only the
        /// definition's Guid, so that id is the handle for ending the search.
        /// </summary>
        void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener);
        void RemoveSearch(Guid searchDefinitionId);
        /// <summary>
        /// Message search reports through a non-collection result listener and takes a
        /// MessageSearchKind.
        /// </summary>
        void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener, MessageSearchKind searchKind);
        /// <summary>
        /// ContentSearch uses the same ISearchListener as AddSearch, while GeometrySearch uses its
        /// own listener type.
        /// </summary>
        void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener);
        void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener);

        void RemoveNotificationFromLocalCache(IEnumerable<Guid> id);
        void ClearNotificationsLocalCache();

        /// <summary>
        /// Object subscriptions take a set of ids and a listener, and Unsubscribe takes the same
        /// pair, so callers should pass the same listener instance they subscribed with.
        /// </summary>
        void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener);
        void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener);

        /// <summary>
        /// Each IListener&lt;T&gt; overload subscribes to one kind of item: people, org units,
        /// metadata, notifications, restores or settings.
        /// </summary>
        void Subscribe(IListener<INPerson> listener);
        void Unsubscribe(IListener<INPerson> listener);
        void Subscribe(IListener<INOrganisationUnit> listener);
        void Unsubscribe(IListener<INOrganisationUnit> listener);
        void Subscribe(IListener<INMetadata> listener);
        void Unsubscribe(IListener<INMetadata> listener);
        void Subscribe(IListener<INNotification> listener);
        void Unsubscribe(IListener<INNotification> listener);
        void Subscribe(IListener<NRestored> listener);
        void Unsubscribe(IListener<NRestored> listener);
        void Subscribe(IListener<INSettings> listener);
        void Unsubscribe(IListener<INSettings> listener);

        /// <summary>
        /// Annotation subscriptions are keyed by the annotation id and report Guids.
        /// </summary>
        void Subscribe(Guid annotationId, IListener<Guid> objectsListener);
        void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener);
        void Subscribe(IListener<INMessage> listener);
        void Unsubscribe(IListener<INMessage> listener);

        /// <summary>
        /// Chat subscriptions are keyed by chat id and split by payload: messages and members go
        /// through result listeners, and typing info goes through a plain listener.
        /// </summary>
        void Subscribe(Guid chatId, IResultListener<INMessage> listener);
        void Unsubscribe(Guid chatId, IResultListener<INMessage> listener);
        void Subscribe(Guid chatId, IResultListener<INChatMember> listener);
        void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener);
        void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener);
        void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener);

        /// <summary>
        /// Online-state listeners receive PersonOnlineStateInfo values, each carrying a person id
        /// and a flag; CheckIsOnline takes one person id.
        /// </summary>
        void Subscribe(IListener<PersonOnlineStateInfo> listener);
        void Unsubscribe(IListener<PersonOnlineStateInfo> listener);
        void Subscribe(IListener<INChatInfo> listener);
        void Unsubscribe(IListener<INChatInfo> listener);
        /// <summary>
        /// UnsubscribeAll takes no arguments, so it cannot be limited to one listener or one id.
        /// </summary>
        void UnsubscribeAll();

        /// <summary>
        /// Correspondence history has get, set and delete calls keyed by annotation id. The getter
        /// returns void, so its result does not come back from the call.
        /// </summary>
        void GetAnnotationCorrespondenceHistory(Guid annotationId);
        void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds);
        void DeleteAnnotationCorrespondenceHistory(Guid annotationId);

        /// <summary>
        /// Returns a Guid for the batch. source defaults to Native, mergePolicy defaults to Deny,
        /// and extensionId defaults to null. The person and org-unit update overloads return
        /// nothing.
        /// </summary>
        Guid Apply(IEnumerable<INChange> changes, string reason, ChangesetDataSource source = ChangesetDataSource.Native, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny, Guid? extensionId = null);
        void Apply(DPersonUpdateInfo updateInfo);
        void Apply(DOrganisationUnitUpdateInfo updateInfo);

        void ChangeSettings(INSettingsChange change);

        /// <summary>
        /// GetSynchronizationState reads one id's state. Discard, DiscardChanges and RetryChanges
        /// act on changes given as objects, as an identity Guid, or as a RetryChange.
        /// </summary>
        SynchronizationState GetSynchronizationState(Guid id);
        void Discard(IEnumerable<INObject> change);
        void DiscardChanges(Guid identity);
        void RetryChanges(RetryChange retry);

        /// <summary>
        /// rootId is nullable, so a call can omit the root; the ids come back through the listener
        /// rather than as a return value.
        /// </summary>
        void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener);

        void SendMessage(INMessage message);
        /// <summary>
        /// LoadMessages takes one lower bound, separate local and server upper bounds and a page
        /// size, and reports to a listener. LoadMessagesAsync takes only the server bound and
        /// returns a list.
        /// </summary>
        void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtcLocal, DateTime toUtcServer, int pageSize, IResultListener<INMessage> listener);
        Task<List<INMessage>> LoadMessagesAsync(Guid chatId, DateTime fromUtc, DateTime toUtcServer, int pageSize);
        Task<List<INChatMember>> LoadMembersAsync(Guid chatId, DateTime fromUtc);
        void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener);

        /// <summary>
        /// Pages through chats by a DateTime cursor and a count. skipObjectRelated must be passed
        /// here, while LoadChatsAsync defaults it to true.
        /// </summary>
        void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated);
        void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener);
        void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IListener<INChatRelation> listener);
        /// <summary>
        /// Takes both a chat id and a person id, so the first unread message is looked up for that
        /// person.
        /// </summary>
        void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener);
        /// <summary>
        /// One chat by id can be loaded either through a result listener or as a Task.
        /// </summary>
        void LoadChat(Guid chatId, IResultListener<INChatInfo> listener);
        Task<INChatInfo> LoadChatAsync(Guid id);
        void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener);
        /// <summary>
        /// Filters cached chats by title words and person ids; the results arrive through the
        /// listener.
        /// </summary>
        void SearchCachedChats(IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> listener);

        void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener);
        /// <summary>
        /// Takes only a chat id; the typing person is not passed.
        /// </summary>
        void TypingMessage(Guid chatId);

        Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids);

        void PublishAutomationEvent(AutomationEventArgs automationEventArgs);

        /// <summary>
        /// A command is named by a string and carries raw bytes; the result comes back as
        /// PServerCommandRequestResult.
        /// </summary>
        Task<PServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data);

        /// <summary>
        /// Custom notifications are matched by name and generic type T. The listener is typed as
        /// object, so the compiler does not check it against T.
        /// </summary>
        void SubscribeCustomNotifications<T>(string name, object listener);
        void UnsubscribeCustomNotifications<T>(string name, object listener);

        /// <summary>
        /// The class constraint requires T to be a reference type.
        /// </summary>
        T CreateCustomNotificationProxy<T>(string name) where T : class;

        Task CreateExternalTaskAsync(INExternalTask task);
        Task CancelTaskAsync(Guid id);

        IObjectSecurity GetObjectSecurity();

        void CheckIsOnline(int personId);

        /// <summary>
        /// Returns int ids for one object as a read-only collection.
        /// </summary>
        IReadOnlyCollection<int> GetSubscribers(INObject obj);

        Task<List<INChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true);
    }
}
