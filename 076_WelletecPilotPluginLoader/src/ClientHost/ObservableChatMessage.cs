/*
 * Relays chat messages from a projections repository to IObservable subscribers. Subscribe builds
 * a nested listener that registers with the repository in its constructor and passes each message,
 * converted by DataObjects.Create, to its observer's OnNext. Disposing the observable disposes all
 * stored listeners, and each listener then removes itself from the repository on the WPF
 * application dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Data;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class ObservableChatMessage : NotifyingDisposable, IObservable<IChatMessage>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// Tracks the listeners made by Subscribe, so disposing this observable can release all of
        /// them.
        /// </summary>
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableChatMessage(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        public IDisposable Subscribe(IObserver<IChatMessage> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _dispatcher));
        }

        public override void Dispose()
        {
            // The Disposed event fires before the listeners are disposed.
            base.Dispose();
            _subscribers.Dispose();
        }

        [Serializable]
        private class Unsubscriber : NotifyingDisposable, IListener<INMessage>, IDispatchingListener
        {
            private readonly IObserver<IChatMessage> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly IContextThreadDispatcher _dispatcher;

            public Unsubscriber(IObserver<IChatMessage> observer, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
            {
                _observer = observer;
                _repository = repository;
                _dispatcher = dispatcher;

                repository.Subscribe(this);
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            /// <summary>
            /// Converts and forwards messages in enumeration order, and OnCompleted and OnError are
            /// never called here.
            /// </summary>
            public void Notify(IEnumerable<INMessage> ou)
            {
                foreach (var ouUpdated in ou)
                {
                    _observer.OnNext(DataObjects.Create(ouUpdated));
                }
            }

            public override void Dispose()
            {
                base.Dispose();

                // Invoke runs the unregistration synchronously on the application's UI dispatcher
                // and blocks the disposing thread until it is done.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _repository.Unsubscribe(this);
                });
            }
        }
    }
}
