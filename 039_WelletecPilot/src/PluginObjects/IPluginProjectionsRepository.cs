/*
 * Declares the contract through which plugin code reaches server data: objects, people, types,
 * organisation units, access levels, file storage, server commands, notifications, chats and
 * external tasks. Reads come as synchronous getters or as Task-returning loaders, and change
 * tracking comes as IObservable streams the caller subscribes to. The interface extends
 * IDisposable, so whoever holds an implementation must dispose it when done.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using SDK;
    using SDK.Data;

    public interface IPluginProjectionsRepository : IDisposable
    {
        IDataObject GetRootObject();

        IDataObject GetObject(Guid id);

        IEnumerable<IDataObject> GetObjects(IEnumerable<Guid> ids);

        IPerson GetPerson(int id);

        IEnumerable<IPerson> GetPeople();

        IPerson GetCurrentPerson();

        /// <summary>
        /// Takes an array of ids, unlike the Obsolete SubscribeObjects below, which takes any
        /// IEnumerable; calling any member marked Obsolete raises a compiler warning at the call
        /// site.
        /// </summary>
        IObservable<IDataObject> SubscribeObjects2(Guid[] ids);

        IObservable<IPerson> SubscribePeople2();

        IObservable<IType> SubscribeTypes2();

        IObservable<IOrganisationUnit> SubscribeOrganisationUnit2();

        IObservable<INotification> SubscribeNotification2(NotificationKind kind);

        IType GetType(int id);

        IType GetType(string name);

        IEnumerable<IType> GetTypes();

        IEnumerable<IUserState> GetUserStates();

        IEnumerable<IUserStateMachine> GetUserStateMachines();

        IEnumerable<IReportItem> GetReportItems();

        IOrganisationUnit GetOrganisationUnit(int id);

        /// <summary>
        /// Access is computed for one object and one person id; the overload below is asynchronous
        /// and keyed by position id instead.
        /// </summary>
        AccessLevel GetCurrentAccess(Guid objectId, int personId);

        Task<AccessLevel> GetPositionAccessAsync(Guid objectId, int positionId);

        IEnumerable<IOrganisationUnit> GetOrganisationUnit();

        string GetStoragePath();

        /// <summary>
        /// Overload scoped to a single object; the parameterless form above takes no object id.
        /// </summary>
        string GetStoragePath(Guid objId);

        IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> paths);

        void Mount(Guid objId);

        Task MountAsync(Guid objId);

        Guid GetDatabaseId();

        /// <summary>
        /// T is constrained to reference types; the overload below also takes a command processor
        /// name.
        /// </summary>
        T GetServerCommandProxy<T>() where T : class;

        T GetServerCommandProxy<T>(string commandProcessorName) where T : class;

        /// <summary>
        /// Untyped path for server commands: the payload goes as raw bytes and the answer comes
        /// back as ServerCommandRequestResult instead of through a typed proxy.
        /// </summary>
        Task<ServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data);

        [Obsolete]
        IObservable<IPerson> Subscribe();

        [Obsolete]
        IObservable<IType> SubscribeTypes();

        [Obsolete]
        IObservable<IOrganisationUnit> SubscribeOrganisationUnit();

        [Obsolete]
        IObservable<INotification> SubscribeNotification(NotificationKind kind);

        [Obsolete]
        IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids);

        [Obsolete]
        ITaskObject GetTask(Guid id);

        [Obsolete]
        IEnumerable<ITaskObject> GetTasks(IEnumerable<Guid> ids);

        [Obsolete]
        IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids);

        [Obsolete]
        IObservable<IWorkflowObject> SubscribeWorkflow(IEnumerable<Guid> ids);

        [Obsolete]
        IObservable<IStageObject> SubscribeStageObjects(IEnumerable<Guid> ids);

        [Obsolete]
        IObservable<ITaskMessage> SubscribeTaskMessages(IEnumerable<Guid> ids);

        IObservable<IHistoryItem> GetHistoryItems(IEnumerable<Guid> ids);

        /// <summary>
        /// Paired with UnsubscribeCustomNotifications, which takes the same type argument, name and
        /// listener.
        /// </summary>
        void SubscribeCustomNotifications<T>(string name, object listener);

        void UnsubscribeCustomNotifications<T>(string name, object listener);

        T CreateCustomNotificationProxy<T>(string name) where T : class;

        /// <summary>
        /// Bounds the chat messages by two UTC times and caps the count with maxNumber.
        /// </summary>
        Task<IReadOnlyList<IChatMessage>> LoadMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber);

        Task<IReadOnlyList<IChatMember>> LoadChatMembersAsync(Guid chatId, DateTime dateFromUtc);

        void SendMessage(IChatMessage message);

        Task<IChat> LoadChatAsync(Guid id);

        Task<IEnumerable<Guid>> LoadCleanableFileIds();

        /// <summary>
        /// When the caller omits skipObjectRelated, it defaults to true.
        /// </summary>
        Task<IReadOnlyList<IChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true);

        IObservable<IChatInfo> SubscribeChats();

        IObservable<IChatMessage> SubscribeChatMessages();

        /// <summary>
        /// Source, object, project and group ids are nullable and may be passed as null, while the
        /// task payload goes as raw bytes.
        /// </summary>
        Task CreateExternalTaskAsync(Guid id, string type, Guid? sourceId, Guid? objectId, Guid? projectId, Guid? groupId, int initiatorId, DateTime dateCreated, byte[] taskData);

        Task CancelTaskAsync(Guid id);

        /// <summary>
        /// Загрузить объект.
        /// </summary>
        /// <param name="id">Идентификатор объекта.</param>
        Task<IDataObject> LoadObjectAsync(Guid id);

        /// <summary>
        /// Загрузить объекты.
        /// </summary>
        /// <param name="ids">Идентификаторы объектов.</param>
        Task<IDataObject[]> LoadObjectsAsync(Guid[] ids);
    }
}
