/*
 * Feeds plugin observers with data objects for a fixed set of ids from the projections repository.
 * Each Subscribe call builds an Unsubscriber that registers with the repository for those ids and
 * pushes the current objects once. After that it pushes fresh cached copies whenever the
 * repository reports a change to any of them. The first batch goes through the optional
 * dispatcher, or the thread pool when none is given. Objects still in the NoData state are never
 * passed on, and a volatile flag stops all delivery once the subscriber is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class ObservableDataObject : NotifyingDisposable, IObservable<SDK.IDataObject>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly Guid[] _ids;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableDataObject(IProjectionsRepository repository, IEnumerable<Guid> ids, IContextThreadDispatcher dispatcher = null)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<SDK.IDataObject> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _ids, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        private class Unsubscriber : NotifyingDisposable, IObjectsListener, IDispatchingListener
        {
            private readonly IObserver<SDK.IDataObject> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly Guid[] _ids;
            private readonly IContextThreadDispatcher _dispatcher;
            private volatile bool _isDisposed;

            public Unsubscriber(IObserver<SDK.IDataObject> observer, IProjectionsRepository repository, Guid[] ids, IContextThreadDispatcher dispatcher = null)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;
                _dispatcher = dispatcher;
                // Registering before the snapshot read means a change made between the two still
                // arrives through Notify.
                repository.Subscribe(ids, this);
                var cached = repository.GetObjects(ids);
                // With no dispatcher the first batch runs on the thread pool, so the observer may
                // receive it on any thread.
                if (_dispatcher == null)
                {
                    Task.Run(() => ObjectsOnNext(cached));
                }
                else
                {
                    dispatcher.BeginInvoke(() => ObjectsOnNext(cached));
                }

            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {
                if (_isDisposed)
                {
                    return;
                }
                // Only ids this subscriber watches are reloaded: with watched ids {A, B} and a
                // notification for {B, C}, just B is fetched and pushed.
                var objs = _ids.Intersect(ids);
                var objects = _repository.GetCachedObjects(objs);
                ObjectsOnNext(objects);
            }            

            public override void Dispose()
            {
                base.Dispose();
                // Once this is set, both Notify and a still-queued first batch return early
                // without touching the observer.
                _isDisposed = true;
                _repository.Unsubscribe(_ids, this);
            }

            private void ObjectsOnNext(IEnumerable<IObject> objects)
            {
                if (_isDisposed)
                {
                    return;
                }
                foreach (var obj in objects)
                {
                    if (obj.DataState != DataState.NoData)
                    {
                        _observer.OnNext(DataObjects.Create(obj));
                    }
                }
            }
        }
    }
}
