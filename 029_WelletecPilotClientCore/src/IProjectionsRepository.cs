/*
 * Client-side contract for reading and changing the data model: types and metadata, objects,
 * people, organisation units, settings, searches, notifications, chats and history. Simple reads
 * are synchronous getters and a few are Task-based. Most pushed data reaches callers through
 * listeners, which are added with a Subscribe overload and removed with the matching Unsubscribe.
 * Changes go through Apply, which can sit between BeginApplyChangesTransaction and
 * EndApplyChangesTransaction, and Discard or DiscardChanges drop them. Because it extends
 * IStateDataLoader, an implementation serves that contract too.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore
{
    public interface IProjectionsRepository : IStateDataLoader
    {
        /// <summary>
        /// IsInitialized, together with the Initialized event declared further down, lets a caller
        /// find out whether Initialize has completed before it reads.
        /// </summary>
        bool IsInitialized { get; }
        void Initialize();
        /// <summary>
        /// Of the two GetTypes overloads, this one returns only the requested ids as a sequence.
        /// The parameterless one returns every type in a map keyed by type id.
        /// </summary>
        IEnumerable<INType> GetTypes(IEnumerable<int> ids);
        INType GetType(int id);
        INType GetType(string name);
        INMetadata GetMetadata();
        long GetMetadataVersion();
        
        IReadOnlyDictionary<int, INType> GetTypes();

        IEnumerable<INUserState> GetUserStates();

        /// <summary>
        /// GetObject fetches a single id. GetObjects takes a batch and a priority, which is
        /// OperationPriority.High when the caller passes none.
        /// </summary>
        IObject GetObject(Guid id);
        INPerson GetPerson(int id);
        Guid GetDatabaseId();
        IReadOnlyDictionary<int, INPerson> GetPeople();

        INPerson CurrentPerson();

        IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.High);

        INOrganisationUnit GetOrganisationUnit(int id);
        IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits();
        INPerson GetPersonOnOrganisationUnit(int id);

        ISettings GetPersonalSettings();
        ISettings GetCommonSettings();

        /// <summary>
        /// AddSearch registers a definition with an ISearchListener, which receives results through
        /// UpdateSearchResult. RemoveSearch identifies the search only by the definition's Guid and
        /// takes no listener.
        /// </summary>
        void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener);
        void RemoveSearch(Guid searchDefinitionId);
        void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener);
        void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener);

        void RemoveNotificationFromLocalCache(IEnumerable<Guid> id);
        void ClearNotificationsLocalCache();

        /// <summary>
        /// Each Subscribe overload has an Unsubscribe twin with the same parameters, so a
        /// registration is undone by passing the same key and listener again. UnsubscribeAll takes
        /// no arguments.
        /// </summary>
        void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener);
        void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener);
        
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

        void Subscribe(Guid annotationId, IListener<Guid> objectsListener);
        void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener);

        void Subscribe(IListener<INMessage> listener);
        void Unsubscribe(IListener<INMessage> listener);

        /// <summary>
        /// These two chat-keyed overloads differ only in listener type, so the compiler picks one
        /// from IResultListener&lt;INMessage&gt; versus IResultListener&lt;INChatMember&gt;.
        /// </summary>
        void Subscribe(Guid chatId, IResultListener<INMessage> listener);
        void Unsubscribe(Guid chatId, IResultListener<INMessage> listener);

        void Subscribe(Guid chatId, IResultListener<INChatMember> listener);
        void Unsubscribe(Guid chatId, IResultListener<INChatMember> listener);

        void Subscribe(Guid chatId, IListener<TypingMessageInfo> listener);
        void Unsubscribe(Guid chatId, IListener<TypingMessageInfo> listener);

        void Subscribe(IListener<INChatInfo> listener);
        void Unsubscribe(IListener<INChatInfo> listener);

        void UnsubscribeAll();

        void GetAnnotationCorrespondenceHistory(Guid annotationId);
        void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds);
        void DeleteAnnotationCorrespondenceHistory(Guid annotationId);

        /// <summary>
        /// The Begin and End calls bracket one or more Apply calls. Apply returns a Guid, and when
        /// its optional arguments are omitted it uses ChangesetDataSource.Pilot,
        /// MergeChangePolicy.None and no extension id.
        /// </summary>
        void BeginApplyChangesTransaction();
        Guid Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies, string reason, ChangesetDataSource source = ChangesetDataSource.Pilot, MergeChangePolicy mergePolicy = MergeChangePolicy.None, Guid? extensionId = null);
        void EndApplyChangesTransaction();

        void Apply(DPersonUpdateInfo updateInfo);
        void Apply(DOrganisationUnitUpdateInfo updateInfo);
        void ChangeSettings(INSettingsChange change);

        SynchronizationState GetSynchronizationState(Guid id);
        /// <summary>
        /// Discard takes INObject instances, while DiscardChanges takes a single Guid.
        /// </summary>
        void Discard(IEnumerable<INObject> change);
        void DiscardChanges(Guid identity);

        event EventHandler Initialized;
        event EventHandler<FileOperationProgressEventArgs> UploadProgress;

        void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener);

        void SendMessage(INMessage message);
        /// <summary>
        /// Most chat loaders page by a UTC time window and a page size, and LoadChats by a starting
        /// time and a count. All of them deliver results through listeners rather than return
        /// values.
        /// </summary>
        void LoadMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener);
        void LoadUnsentMessages(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IResultListener<INMessage> listener);
        void LoadChats(DateTime next, int count, IResultListener<INChatInfo> listener, bool skipObjectRelated);
        void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> listener);
        void LoadChatAttachments(Guid chatId, DateTime fromUtc, DateTime toUtc, int pageSize, IListener<INChatRelation> listener);
        void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener);
        void LoadChat(Guid chatId, IResultListener<INChatInfo> listener);
        void LoadPersonalChat(int personId, IResultListener<INChatInfo> listener);
        void LoadChatMembers(Guid chatId, IResultListener<INChatMember> listener);
        void TypingMessage(Guid chatId);

        Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids);

        void PublishAutomationEvent(AutomationEventArgs automationEventArgs);

        /// <summary>
        /// InvokeServerCommand sends a named command with a raw byte payload and returns a Task of
        /// the result.
        /// </summary>
        Task<ServerCommandRequestResult> InvokeServerCommand(string commandName, byte[] data);
    
        /// <summary>
        /// Custom notifications are keyed by a string name and the type argument T. The listener is
        /// typed as object, so the compiler does not check that it fits T.
        /// </summary>
        void SubscribeCustomNotifications<T>(string name, object listener);
        void UnsubscribeCustomNotifications<T>(string name, object listener);

        /// <summary>
        /// The where T : class constraint limits the proxy type to reference types, such as an
        /// interface.
        /// </summary>
        T CreateCustomNotificationProxy<T>(string name) where T : class;

        IObjectSecurity GetObjectSecurity();
    }
}
