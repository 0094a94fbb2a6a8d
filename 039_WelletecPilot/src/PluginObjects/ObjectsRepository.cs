/*
 * Gives plugins a read-and-subscribe view of client data by forwarding to an
 * IPluginProjectionsRepository; the class is exported through MEF as IObjectsRepository and is
 * reachable across domains by reference. Lookups, loads, task calls and server-command calls
 * return the repository's results directly. Subscriptions come in two forms. The methods marked
 * Obsolete wrap the repository's observable in a new CrossDomainObservable. The newer methods,
 * which carry a 2 suffix, return the repository's observable as it is. History items are wrapped
 * in the same way as the obsolete subscriptions. Two lookups are not offered and throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IObjectsRepository))]
    public class ObjectsRepository : MarshalByRefObject, IObjectsRepository
    {
        /// <summary>
        /// This repository is the only source of every answer; the class adds no caching or state
        /// of its own, and unlike the other wrappers here it has no Dispose.
        /// </summary>
        private readonly IPluginProjectionsRepository _repository;

        public ObjectsRepository(IPluginProjectionsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Always throws NotSupportedException, as GetRootObject does too. Through this class,
        /// objects are reachable only through the load and subscribe methods.
        /// </summary>
        public IDataObject GetCachedObject(Guid id)
        {
            throw new NotSupportedException();
        }

        public IDataObject GetRootObject()
        {
            throw new NotSupportedException();
        }

        public IPerson GetPerson(int id)
        {
            return _repository.GetPerson(id);
        }

        public IEnumerable<IPerson> GetPeople()
        {
            return _repository.GetPeople();
        }

        public IPerson GetCurrentPerson()
        {
            return _repository.GetCurrentPerson();
        }

        public IType GetType(int id)
        {
            return _repository.GetType(id);
        }

        public IType GetType(string name)
        {
            return _repository.GetType(name);
        }

        public IEnumerable<IType> GetTypes()
        {
            return _repository.GetTypes();
        }

        public IEnumerable<IUserState> GetUserStates()
        {
            return _repository.GetUserStates();
        }

        public IEnumerable<IUserStateMachine> GetUserStateMachines()
        {
            return _repository.GetUserStateMachines();
        }

        public IEnumerable<IReportItem> GetReportItems()
        {
            return _repository.GetReportItems();
        }

        /// <summary>
        /// Answers synchronously, whereas GetPositionAccessAsync below hands back the repository's
        /// Task without awaiting it.
        /// </summary>
        public AccessLevel GetCurrentAccess(Guid objectId, int personId)
        {
            return _repository.GetCurrentAccess(objectId, personId);
        }
        
        public Task<AccessLevel> GetPositionAccessAsync(Guid objectId, int positionId)
        {
            return _repository.GetPositionAccessAsync(objectId, positionId);
        }

        public IOrganisationUnit GetOrganisationUnit(int id)
        {
            return _repository.GetOrganisationUnit(id);
        }

        public string GetStoragePath()
        {
            return _repository.GetStoragePath();
        }

        public string GetStoragePath(Guid objId)
        {
            return _repository.GetStoragePath(objId);
        }

        public IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> paths)
        {
            return _repository.GetStorageObjects(paths);
        }

        /// <summary>
        /// Returns the repository's observable unwrapped, unlike the Obsolete SubscribeObjects
        /// further down, which wraps its result.
        /// </summary>
        public IObservable<IDataObject> SubscribeObjects2(Guid[] ids)
        {
            return _repository.SubscribeObjects2(ids);
        }

        [Obsolete]
        public IObservable<IType> SubscribeTypes()
        {
            return new CrossDomainObservable<IType>(_repository.SubscribeTypes());
        }

        public IObservable<IType> SubscribeTypes2()
        {
            return _repository.SubscribeTypes2();
        }

        [Obsolete]
        public IObservable<IPerson> SubscribePeople()
        {
            // The people stream comes from the repository's method named Subscribe, not one named
            // after people.
            return new CrossDomainObservable<IPerson>(_repository.Subscribe());
        }

        public IObservable<IPerson> SubscribePeople2()
        {
            return _repository.SubscribePeople2();
        }

        [Obsolete]
        public IObservable<IOrganisationUnit> SubscribeOrganisationUnits()
        {
            return new CrossDomainObservable<IOrganisationUnit>(_repository.SubscribeOrganisationUnit());
        }

        public IObservable<IOrganisationUnit> SubscribeOrganisationUnits2()
        {
            return _repository.SubscribeOrganisationUnit2();
        }

        [Obsolete]
        public IObservable<INotification> SubscribeNotification(NotificationKind kind)
        {
            return new CrossDomainObservable<INotification>(_repository.SubscribeNotification(kind));
        }

        public IObservable<INotification> SubscribeNotification2(NotificationKind kind)
        {
            return _repository.SubscribeNotification2(kind);
        }

        public void Mount(Guid objId)
        {
            _repository.Mount(objId);
        }

        public Task MountAsync(Guid objId)
        {
            return _repository.MountAsync(objId);
        }

        [Obsolete]
        public IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids)
        {
            return new CrossDomainObservable<ITaskObject>(_repository.SubscribeTasks(ids));
        }

        [Obsolete]
        public IObservable<IWorkflowObject> SubscribeWorkflow(IEnumerable<Guid> ids)
        {
            return new CrossDomainObservable<IWorkflowObject>(_repository.SubscribeWorkflow(ids));
        }

        [Obsolete]
        public IObservable<IStageObject> SubscribeStageObjects(IEnumerable<Guid> ids)
        {
            return new CrossDomainObservable<IStageObject>(_repository.SubscribeStageObjects(ids));
        }

        [Obsolete]
        public IObservable<ITaskMessage> SubscribeTaskMessages(IEnumerable<Guid> ids)
        {
            return new CrossDomainObservable<ITaskMessage>(_repository.SubscribeTaskMessages(ids));
        }

        [Obsolete]
        public IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
        {
            return new CrossDomainObservable<IDataObject>(_repository.SubscribeObjects(ids));
        }

        /// <summary>
        /// Maps to the repository's parameterless GetOrganisationUnit, whose result is returned as
        /// the whole enumeration.
        /// </summary>
        public IEnumerable<IOrganisationUnit> GetOrganisationUnits()
        {
            return _repository.GetOrganisationUnit();
        }

        public Guid GetDatabaseId()
        {
            return _repository.GetDatabaseId();
        }

        /// <summary>
        /// Both overloads forward only the type argument and, in the second, the processor name;
        /// the class constraint limits T to reference types.
        /// </summary>
        public T GetServerCommandProxy<T>() where T : class
        {
            return _repository.GetServerCommandProxy<T>();
        }

        public T GetServerCommandProxy<T>(string commandProcessorName) where T : class
        {
            return _repository.GetServerCommandProxy<T>(commandProcessorName);
        }

        public Task<ServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data)
        {
            return _repository.InvokeServerCommandAsync(commandName, data);
        }

        /// <summary>
        /// Not marked Obsolete, yet wrapped in a new CrossDomainObservable on every call, as the
        /// old subscriptions are.
        /// </summary>
        public IObservable<IHistoryItem> GetHistoryItems(IEnumerable<Guid> ids)
        {
            return new CrossDomainObservable<IHistoryItem>(_repository.GetHistoryItems(ids));
        }

        /// <summary>
        /// Awaits instead of returning the repository's Task, so the returned Task completes when
        /// the repository's Task does and rethrows its exception on failure. All nine values pass
        /// through unchanged.
        /// </summary>
        public async Task CreateExternalTaskAsync(Guid id, string type, Guid? sourceId, Guid? objectId, Guid? projectId, Guid? groupId,
            int initiatorId, DateTime dateCreated, byte[] taskData)
        {
            await _repository.CreateExternalTaskAsync(
                id, type, sourceId, objectId, projectId, groupId, initiatorId, dateCreated, taskData);
        }

        public async Task CancelTaskAsync(Guid id)
        {
            await _repository.CancelTaskAsync(id);
        }

        /// <summary>
        /// Subscribe and Unsubscribe take the same type argument, name and object-typed listener,
        /// and forward them untouched.
        /// </summary>
        public void SubscribeCustomNotifications<T>(string name, object listener)
        {
            _repository.SubscribeCustomNotifications<T>(name, listener);
        }

        public void UnsubscribeCustomNotifications<T>(string name, object listener)
        {
            _repository.UnsubscribeCustomNotifications<T>(name, listener);
        }

        public Task<IDataObject> LoadObjectAsync(Guid id)
        {
            return _repository.LoadObjectAsync(id);
        }

        public Task<IDataObject[]> LoadObjectsAsync(Guid[] ids)
        {
            return _repository.LoadObjectsAsync(ids);
        }

        public T CreateCustomNotificationProxy<T>(string name) where T : class
        {
            return _repository.CreateCustomNotificationProxy<T>(name);
        }

        public Task<IEnumerable<Guid>> LoadCleanableFileIds()
        {
            return _repository.LoadCleanableFileIds();
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
