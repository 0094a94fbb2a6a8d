/*
 * Exposes a fixed set of repository objects as an observable stream of stage objects. Each
 * subscription creates an Unsubscriber that registers with the repository as a listener. It posts
 * the objects' current state through the UI dispatcher, then forwards later change notifications
 * for the tracked ids. Disposing a subscription stops forwarding at once and unregisters on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader
{
    [Obsolete]
    public class ObservableDataStageObject : CrossAppDomainObject, IObservable<IStageObject>
    {
        private readonly IProjectionsRepository _repository;
        private readonly Guid[] _ids;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableDataStageObject(IProjectionsRepository repository,
            IEnumerable<Guid> ids)
        {
            _repository = repository;
            // The ids are copied once and the array is shared by every subscription.
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<IStageObject> observer)
        {
            // Subscriptions are kept so that disposing this observable also disposes them.
            return _subscribers.Add(new Unsubscriber(observer, _repository, _ids));
        }

        protected override void DisposeCore()
        {
            _subscribers.Dispose();
        }

        private class Unsubscriber : CrossAppDomainObject, IObjectsListener
        {
            private readonly IObserver<IStageObject> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly Guid[] _ids;
            private volatile bool _isDisposed;

            public Unsubscriber(IObserver<IStageObject> observer, IProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;
                // Registering before the initial read means a change that happens between the read
                // and registration is still reported.
                repository.Subscribe(ids, this);

                var objects = repository.GetObjects(ids, OperationPriority.Normal);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ObjectsOnNext(objects);
                }));
            }

            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {
                if (_isDisposed)
                    return;
                // Notifications may name ids outside this subscription. With tracked {A,B} and
                // notified {A,C}, only A is fetched.
                var objects = _repository.GetObjects(ids.Intersect(_ids), OperationPriority.Normal);
                ObjectsOnNext(objects);
            }

            protected override void DisposeCore()
            {
                // The flag is set immediately, so notifications arriving before the queued
                // unsubscribe runs are ignored.
                _isDisposed = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _repository.Unsubscribe(_ids, this);
                }));
            }

            private void ObjectsOnNext(IEnumerable<IObject> objects)
            {
                foreach (var projection in objects)
                {
                    // Objects whose DataState is None produce no item.
                    if (projection.DataState != DataState.None)
                        _observer.OnNext(DataObjects.CreateStage(projection.Source));
                }
            }
        }
    }
}
