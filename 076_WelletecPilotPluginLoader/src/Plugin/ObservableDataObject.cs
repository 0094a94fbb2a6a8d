/*
 * Turns the repository's listener callbacks into an IObservable of data objects for a fixed set of
 * ids. Each Subscribe creates an Unsubscriber that registers itself with the repository, pushes
 * the objects that are already available, and then pushes each object reported through Notify.
 * Disposing the Unsubscriber removes the registration. Objects whose State is NotLoaded are never
 * pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    public class ObservableDataObject : MarshalByRefObject, IObservable<IDataObject>
    {
        private readonly IPluginProjectionsRepository _repository;
        private readonly Guid[] _ids;

        public ObservableDataObject(IPluginProjectionsRepository repository, IEnumerable<Guid> ids)
        {
            _repository = repository;
            // ToArray enumerates ids once here, so later changes to the caller's sequence do not
            // alter which objects are watched.
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<IDataObject> observer)
        {
            return new Unsubscriber(observer, _repository, _ids);
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private class Unsubscriber : MarshalByRefObject, IDisposable, IObjectsListener
        {
            private readonly IObserver<IDataObject> _observer;
            private readonly IPluginProjectionsRepository _repository;
            private readonly Guid[] _ids;

            public Unsubscriber(IObserver<IDataObject> observer, IPluginProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;
                // Registering before reading the current objects means a change arriving between
                // the two calls still reaches Notify instead of being missed.
                repository.Subscribe(ids, this);
                var objects = repository.GetObjects(ids);
                foreach (var @object in objects)
                {
                    if (@object.State != DataState.NotLoaded)
                        _observer.OnNext(@object);
                }
            }

            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {

                // The notification type is not consulted. Every reported id is re-read and pushed
                // if it is loaded; for example, ids {a, b} with b NotLoaded yields only a.
                foreach (var id in ids)
                {
                    var obj = _repository.GetObject(id);
                    if (obj.State != DataState.NotLoaded)
                        _observer.OnNext(obj);
                }
            }

            public void Dispose()
            {
                _repository.Unsubscribe(_ids, this);
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
