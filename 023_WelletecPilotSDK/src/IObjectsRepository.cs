/*
 * Declares the data access contract for objects, people, types, states and organisation units. It
 * works in three styles: plain getters return a value at once, Task-returning methods load or act
 * asynchronously, and IObservable-returning methods push items to subscribers as they arrive. Data
 * objects are keyed by Guid, while people, types, positions and organisation units use int ids, so
 * each lookup needs the matching kind of key. Several members come in numbered pairs, such as
 * SubscribeTypes and SubscribeTypes2, whose signatures are identical. GetType is overloaded by int
 * id and by name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK
{
    public interface IObjectsRepository
    {
        IDataObject GetCachedObject(Guid id);
        IDataObject GetRootObject();
        IPerson GetPerson(int id);
        IEnumerable<IPerson> GetPeople();
        IPerson GetCurrentPerson();
        IType GetType(int id);
        IType GetType(string name);
        IEnumerable<IType> GetTypes();
        IEnumerable<IUserState> GetUserStates();
        IEnumerable<IUserStateMachine> GetUserStateMachines();
        IEnumerable<IReportItem> GetReportItems();
        /// <summary>
        /// Access is asked for in two ways: synchronously for a person id, or asynchronously for a
        /// position id. Both return an AccessLevel.
        /// </summary>
        AccessLevel GetCurrentAccess(Guid objectId, int personId);
        Task<AccessLevel> GetPositionAccessAsync(Guid objectId, int positionId);
        IOrganisationUnit GetOrganisationUnit(int id);
        string GetStoragePath();
        string GetStoragePath(Guid objId);
        IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> paths);
        IObservable<IDataObject> SubscribeObjects2(Guid[] ids);
        IObservable<IType> SubscribeTypes();
        IObservable<IType> SubscribeTypes2();
        IObservable<IPerson> SubscribePeople();
        IObservable<IPerson> SubscribePeople2();
        IObservable<IOrganisationUnit> SubscribeOrganisationUnits();
        IObservable<IOrganisationUnit> SubscribeOrganisationUnits2();
        IObservable<INotification> SubscribeNotification(NotificationKind kind);
        IObservable<INotification> SubscribeNotification2(NotificationKind kind);
        void Mount(Guid objId);
        Task MountAsync(Guid objId);
        IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids);
        IObservable<IWorkflowObject> SubscribeWorkflow(IEnumerable<Guid> ids);
        IObservable<IStageObject> SubscribeStageObjects(IEnumerable<Guid> ids);
        IObservable<ITaskMessage> SubscribeTaskMessages(IEnumerable<Guid> ids);
        IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids);
        IEnumerable<IOrganisationUnit> GetOrganisationUnits();
        Guid GetDatabaseId();
        /// <summary>
        /// The type parameter is constrained to reference types. The overload below also takes the
        /// name of the command processor.
        /// </summary>
        T GetServerCommandProxy<T>() where T : class;
        T GetServerCommandProxy<T>(string commandProcessorName) where T : class;
        /// <summary>
        /// The command is chosen by name and its payload is passed as raw bytes. Encoding and
        /// decoding that payload is left to the caller.
        /// </summary>
        Task<ServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data);
        IObservable<IHistoryItem> GetHistoryItems(IEnumerable<Guid> ids);
        /// <summary>
        /// sourceId, objectId, projectId and groupId are nullable, so a task can be created without
        /// any of them. taskData is passed as raw bytes.
        /// </summary>
        Task CreateExternalTaskAsync(Guid id, string type, Guid? sourceId, Guid? objectId, Guid? projectId, Guid? groupId, int initiatorId, DateTime dateCreated, byte[] taskData);
        Task CancelTaskAsync(Guid id);
        /// <summary>
        /// Subscribing and unsubscribing take the same name and listener, with the listener typed
        /// only as object. The generic T is unconstrained here.
        /// </summary>
        void SubscribeCustomNotifications<T>(string name, object listener);
        void UnsubscribeCustomNotifications<T>(string name, object listener);
        Task<IDataObject> LoadObjectAsync(Guid id);
        Task<IDataObject[]> LoadObjectsAsync(Guid[] ids);
        T CreateCustomNotificationProxy<T>(string name) where T : class;
        Task<IEnumerable<Guid>> LoadCleanableFileIds();
    }
}
