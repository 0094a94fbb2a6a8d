/*
 * Streams task messages for a fixed set of object ids from a projections repository to observers.
 * Each subscription creates its own listener, which registers with the repository, fetches the
 * current objects and pushes them to the observer on the WPF dispatcher. Later repository
 * notifications refetch the affected ids and push them again. Disposing the observable disposes
 * every listener it has created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class ObservableTaskMessage : CrossAppDomainObject, IObservable<ITaskMessage>
    {
        private readonly IProjectionsRepository _repository;
        private readonly Guid[] _ids;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableTaskMessage(IProjectionsRepository repository, IEnumerable<Guid> ids)
        {
            _repository = repository;
            // The ids are copied once, and this one array is shared by every listener, so later
            // changes to the caller's sequence have no effect.
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<ITaskMessage> observer)
        {
            // Disposing this object later disposes every listener collected here.
            return _subscribers.Add(new Unsubscriber(observer, _repository, _ids));
        }

        protected override void DisposeCore()
        {
            _subscribers.Dispose();
        }

        private class Unsubscriber : CrossAppDomainObject, IObjectsListener
        {
            private readonly IObserver<ITaskMessage> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly Guid[] _ids;
            private volatile bool _isDisposed;

            public Unsubscriber(IObserver<ITaskMessage> observer, IProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;

                // Registration comes before the initial fetch, so a change that arrives after the
                // fetch still produces a notification.
                repository.Subscribe(ids, this);

                var objects = repository.GetObjects(ids, OperationPriority.Normal);
                // The first batch reaches the observer on the UI dispatcher, after the constructor
                // has returned.
                Application.Current.Dispatcher.BeginInvoke((Action) (() => ObjectsOnNext(objects)));
            }

            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {
                if (_isDisposed)
                    return;

                // Only the watched ids are refetched: with ids {A,B} and a notification for {B,C},
                // only B is fetched. Delivery happens on the notifying thread, not on the
                // dispatcher.
                var toFetch = _ids.Intersect(ids);
                var objects = _repository.GetObjects(toFetch, OperationPriority.Normal);

                ObjectsOnNext(objects);
            }

            protected override void DisposeCore()
            {
                // The flag is set at once, so notifications that arrive before the queued
                // unsubscribe runs are ignored.
                _isDisposed = true;
                Application.Current.Dispatcher.BeginInvoke((Action) (() => _repository.Unsubscribe(_ids, this)));
            }

            private void ObjectsOnNext(IEnumerable<IObject> objects)
            {
                foreach (var o in objects)
                {
                    // Objects without loaded data are skipped and never reach the observer.
                    if (o.DataState == DataState.NoData)
                        continue;

                    var taskMessage = o.ToTaskMessage();
                    _observer.OnNext(DataObjects.CreateTaskMessage(taskMessage));
                }
            }
        }
    }
}
