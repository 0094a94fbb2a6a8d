/*
 * Exposes the client's repository to plugins under the SDK's IObjectsRepository, exported through
 * MEF. Plain reads go straight to IPluginProjectionsRepository. Subscriptions are wrapped instead:
 * object and task streams become ObservableDataObject or ObservableTaskObject built from the ids,
 * and the person, type and organisation unit streams are wrapped in CrossDomainObservable. The
 * instance is a MarshalByRefObject whose lease never expires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(IObjectsRepository))]
    public class ObjectsRepository : MarshalByRefObject, IObjectsRepository
    {
        private readonly IPluginProjectionsRepository _repository;

        public ObjectsRepository(IPluginProjectionsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Nothing is registered with the repository here. A listener is only added when a plugin
        /// calls Subscribe on the returned observable, and each such call adds its own listener.
        /// </summary>
        public IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
        {
            return new ObservableDataObject(_repository, ids);
        }

        public IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids)
        {
            return new ObservableTaskObject(_repository, ids);
        }

        public IDataObject GetObject(Guid id)
        {
            return _repository.GetObject(id);
        }

        public IDataObject GetRootObject()
        {
            return _repository.GetRootObject();
        }

        public IPerson GetPerson(int id)
        {
            return _repository.GetPerson(id);
        }

        public IEnumerable<IPerson> GetPeople()
        {
            return _repository.GetPeople();
        }

        /// <summary>
        /// The people stream comes from the repository's parameterless Subscribe, not from a method
        /// named after people.
        /// </summary>
        public IObservable<IPerson> SubscribePeople()
        {
            return new CrossDomainObservable<IPerson>(_repository.Subscribe());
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

        public IObservable<IType> SubscribeTypes()
        {
            return new CrossDomainObservable<IType>(_repository.SubscribeTypes());
        }

        public IOrganisationUnit GetOrganisationUnit(int id)
        {
            return _repository.GetOrganisationUnit(id);
        }

        /// <summary>
        /// The plural SDK name maps onto the repository's parameterless GetOrganisationUnit
        /// overload, which returns the whole collection.
        /// </summary>
        public IEnumerable<IOrganisationUnit> GetOrganisationUnits()
        {
            return _repository.GetOrganisationUnit();
        }

        public IObservable<IOrganisationUnit> SubscribeOrganisationUnits()
        {
            return new CrossDomainObservable<IOrganisationUnit>(_repository.SubscribeOrganisationUnit());
        }

        /// <summary>
        /// A null lease keeps the object reachable through remoting for as long as its domain runs.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
