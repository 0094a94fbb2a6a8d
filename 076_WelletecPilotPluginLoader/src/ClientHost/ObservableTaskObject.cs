/*
 * Streams data objects for a fixed set of ids to observers as ITaskObject values, and is marked
 * obsolete. Each subscriber registers with the repository for the ids and receives the current
 * objects once through the dispatcher. After that it gets cached copies of the watched ids named
 * in each change notification. Objects in the NoData state are skipped, and the rest are converted
 * with ToTaskObject. Here the dispatcher is required, and removal from the repository is posted to
 * the WPF application dispatcher rather than done inside Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Obsolete]
    public class ObservableTaskObject : NotifyingDisposable, IObservable<ITaskObject>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly Guid[] _ids;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableTaskObject(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IEnumerable<Guid> ids)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<ITaskObject> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _dispatcher, _repository, _ids));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        private class Unsubscriber : NotifyingDisposable, IObjectsListener, IDispatchingListener
        {
            private readonly IObserver<ITaskObject> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly Guid[] _ids;
            private readonly IContextThreadDispatcher _dispatcher;
            private volatile bool _isDisposed;

            public Unsubscriber(IObserver<ITaskObject> observer, IContextThreadDispatcher dispatcher, IProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;
                _dispatcher = dispatcher;
                repository.Subscribe(ids, this);
                var cached = repository.GetObjects(ids);
                // The dispatcher is used without a null check, so callers must pass one here.
                dispatcher.BeginInvoke(() => ObjectsOnNext(cached));
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {
                if (_isDisposed)
                {
                    return;
                }
                // With watched ids {A, B} and a notification for {B, C}, only B is read from the
                // cache and pushed.
                var objs = _ids.Intersect(ids);
                var objects = _repository.GetCachedObjects(objs);
                ObjectsOnNext(objects);
            }

            public override void Dispose()
            {
                base.Dispose();
                // The flag is raised before the deferred unsubscribe is posted, so Notify drops
                // any notifications that arrive before that unsubscribe runs.
                _isDisposed = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => _repository.Unsubscribe(_ids, this)));
            }

            private void ObjectsOnNext(IEnumerable<IObject> objects)
            {
                foreach (var obj in objects)
                {
                    if (obj.DataState != DataState.NoData)
                    {
                        _observer.OnNext(DataObjects.Create(obj).ToTaskObject());
                    }
                }
            }
        }
    }
}
