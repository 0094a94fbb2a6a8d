/*
 * Streams organisation unit changes from the projections repository to plugin observers. Each
 * Subscribe call registers a private Unsubscriber as a listener for INOrganisationUnit batches.
 * Every unit in a batch is converted with DataObjects.Create and pushed with OnNext, without
 * filtering or deduplication. No initial snapshot is sent, so observers see only units the
 * repository reports after they subscribe. The optional dispatcher is only stored and exposed
 * through IDispatchingListener, and disposing a handle unsubscribes that listener.
 */
using System;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
 
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class ObservableOrganisation : NotifyingDisposable, IObservable<SDK.IOrganisationUnit>
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Holds the handle of each subscriber created by Subscribe; Dispose disposes this
        /// collection after the base dispose.
        /// </summary>
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableOrganisation(IProjectionsRepository repository, IContextThreadDispatcher dispatcher = null)
        {
            _dispatcher = dispatcher;
            _repository = repository;
        }

        public IDisposable Subscribe(IObserver<SDK.IOrganisationUnit> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        [Serializable]
        private class Unsubscriber : NotifyingDisposable, IListener<INOrganisationUnit>, IDispatchingListener
        {
            private readonly IObserver<SDK.IOrganisationUnit> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly IContextThreadDispatcher _dispatcher;

            public Unsubscriber(IObserver<SDK.IOrganisationUnit> observer, IProjectionsRepository repository, IContextThreadDispatcher dispatcher = null)
            {
                _observer = observer;
                _repository = repository;
                _dispatcher = dispatcher;
                repository.Subscribe(this);
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void Notify(System.Collections.Generic.IEnumerable<INOrganisationUnit> ou)
            {
                // A batch of three units produces three OnNext calls in batch order; an empty
                // batch produces none.
                foreach (var unit in ou)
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
