/*
 * Publishes the full set of repository types to plugin observers whenever metadata changes. Each
 * Subscribe call registers a private Unsubscriber as a listener for INMetadata batches. Each batch
 * triggers a walk over every entry from GetTypes, with one OnNext per type. Nothing is sent at
 * subscription, so the first values arrive with the first metadata notification. The optional
 * dispatcher is stored and exposed through IDispatchingListener, and disposing a handle
 * unsubscribes the listener.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using IContextThreadDispatcher = Welletec.Pilot.Common.IContextThreadDispatcher;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class ObservableType : NotifyingDisposable, IObservable<SDK.IType>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableType(IProjectionsRepository repository, IContextThreadDispatcher dispatcher = null)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        public IDisposable Subscribe(IObserver<SDK.IType> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        [Serializable]
        private class Unsubscriber : NotifyingDisposable, IListener<INMetadata>, IDispatchingListener
        {
            private readonly IObserver<SDK.IType> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly IContextThreadDispatcher _dispatcher;

            public Unsubscriber(IObserver<SDK.IType> observer, IProjectionsRepository repository, IContextThreadDispatcher dispatcher = null)
            {
                _observer = observer;
                _repository = repository;
                _dispatcher = dispatcher;
                repository.Subscribe(this);
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void Notify(System.Collections.Generic.IEnumerable<INMetadata> metadata)
            {
                // The batch contents are ignored: a change touching one type out of ten still
                // yields ten OnNext calls.
                foreach (var keyValue in _repository.GetTypes())
                {
                    // Only the dictionary values are converted; the keys are not passed on.
                    _observer.OnNext(DataObjects.Create(keyValue.Value));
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
