/*
 * Cross-domain source that ObjectsRepository and ObservableDataObject read objects, tasks, people,
 * types and organisation units from, and that they register listeners with.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public interface IPluginProjectionsRepository
    {
        IDataObject GetRootObject();
        IDataObject GetObject(Guid id);
        IEnumerable<IDataObject> GetObjects(IEnumerable<Guid> ids);

        ITaskObject GetTask(Guid id);
        IEnumerable<ITaskObject> GetTasks(IEnumerable<Guid> ids);

        /// <summary>
        /// ObservableDataObject calls this once per subscription, and later calls Unsubscribe with
        /// the same id array and listener.
        /// </summary>
        void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener);
        void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener);

        IPerson GetPerson(int id);
        IEnumerable<IPerson> GetPeople();
        /// <summary>
        /// The parameterless Subscribe carries people, and ObjectsRepository.SubscribePeople wraps
        /// it.
        /// </summary>
        IObservable<IPerson> Subscribe();

        IPerson GetCurrentPerson();

        IType GetType(int id);
        IType GetType(string name);
        IEnumerable<IType> GetTypes();
        IObservable<IType> SubscribeTypes();

        IOrganisationUnit GetOrganisationUnit(int id);
        IEnumerable<IOrganisationUnit> GetOrganisationUnit();
        IObservable<IOrganisationUnit> SubscribeOrganisationUnit();
    }
}
