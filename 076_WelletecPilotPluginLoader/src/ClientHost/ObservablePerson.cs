/*
 * Streams person changes from the projections repository to plugin observers. Each Subscribe call
 * registers a private Unsubscriber as a listener for INPerson batches. Every person in a batch is
 * converted with DataObjects.Create and forwarded to OnNext in batch order. Observers get no
 * snapshot of existing persons, only changes reported after they subscribe. The dispatcher is
 * optional and is only stored and exposed through IDispatchingListener, while disposing a handle
 * removes the listener from the repository.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class ObservablePerson : NotifyingDisposable, IObservable<SDK.IPerson>
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservablePerson(IProjectionsRepository repository, IContextThreadDispatcher dispatcher = null)
        {
            _dispatcher = dispatcher;
            _repository = repository;
        }

        public IDisposable Subscribe(IObserver<SDK.IPerson> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        [Serializable]
        private class Unsubscriber : NotifyingDisposable, IListener<INPerson>, IDispatchingListener
        {
            private readonly IObserver<SDK.IPerson> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly IContextThreadDispatcher _dispatcher;

            public Unsubscriber(IObserver<SDK.IPerson> observer, IProjectionsRepository repository, IContextThreadDispatcher dispatcher = null)
            {
                _observer = observer;
                _repository = repository;
                _dispatcher = dispatcher;
                // The listener is live from the moment the constructor registers it, so a batch
                // can reach Notify before Subscribe has returned the handle.
                repository.Subscribe(this);
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void Notify(System.Collections.Generic.IEnumerable<INPerson> persnons)
            {
                foreach (var unit in persnons)
                {
                    _observer.OnNext(DataObjects.Create(unit));
                }
            }

            public override void Dispose()
            {
                base.Dispose();
                _repository.Unsubscribe(this);
            }
        }
    }
}
