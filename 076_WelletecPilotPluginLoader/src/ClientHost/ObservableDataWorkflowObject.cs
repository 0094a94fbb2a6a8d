/*
 * Turns a fixed set of repository object ids into an observable stream of workflow objects. Each
 * subscription creates its own listener, which registers with the repository, sends the current
 * objects through the application dispatcher, and then forwards each later change notification for
 * those ids. Disposing the observable disposes every listener it created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;


namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Obsolete]
    public class ObservableDataWorkflowObject : CrossAppDomainObject, IObservable<IWorkflowObject>
    {
        private readonly IProjectionsRepository _repository;
        private readonly Guid[] _ids;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableDataWorkflowObject(IProjectionsRepository repository, IEnumerable<Guid> ids)
        {
            _repository = repository;
            // The ids are copied once and shared by every listener.
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<IWorkflowObject> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _ids));
        }

        protected override void DisposeCore()
        {
            _subscribers.Dispose();
        }

        class Unsubscriber : CrossAppDomainObject, IObjectsListener
        {
            private readonly IObserver<IWorkflowObject> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly Guid[] _ids;
            private volatile bool _isDisposed;

            public Unsubscriber(IObserver<IWorkflowObject> observer, IProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;
                // Registering before the first fetch means a change that arrives between the two
                // calls still reaches Notify.
                repository.Subscribe(ids, this);
                var objects = repository.GetObjects(ids, Welletec.Pilot.LocalStorage.OperationPriority.Medium);
                Application.Current.Dispatcher.BeginInvoke((Action)(() => ObjectsOnNext(objects)));
            }

            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {
                // Volatile flag: a notification that arrives after disposal is dropped.
                if (_isDisposed)
                    return;

                // Only ids this listener watches are fetched; for example, a notice for {A, C}
                // with watched ids {A, B} fetches only A.
                var objects = _repository.GetObjects(ids.Intersect(_ids), Welletec.Pilot.LocalStorage.OperationPriority.Medium);
                ObjectsOnNext(objects);
            }

            protected override void DisposeCore()
            {
                _isDisposed = true;
                // Unregistering is queued on the dispatcher, so a notification may still arrive
                // before it runs; the flag set above covers that case.
                Application.Current.Dispatcher.BeginInvoke((Action)(() => _repository.Unsubscribe(_ids, this)));
            }

            private void ObjectsOnNext(IEnumerable<IObject> objects)
            {
                foreach (var o in objects)
                {
                    // Objects whose DataState is None are not sent to the observer.
                    if (o.DataState != DataState.None)
                        _observer.OnNext(DataObjects.CreateWorkflow(o.Source));
                }
            }
        }
    }
}
