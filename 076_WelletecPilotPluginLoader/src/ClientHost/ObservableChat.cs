/*
 * Passes chat-info updates from a projections repository to IObservable subscribers. Each
 * Subscribe call creates a nested listener that registers with the repository in its constructor
 * and sends every item it receives, wrapped by DataObjects.Create, to its observer. Disposing the
 * observable disposes the stored listeners, and each listener unregisters from the repository on
 * the WPF application dispatcher.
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
    public class ObservableChat : NotifyingDisposable, IObservable<IChatInfo>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// Holds every listener created by Subscribe, so disposing the observable can dispose them
        /// all together.
        /// </summary>
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableChat(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Registration with the repository happens in the listener's constructor, not here.
        /// </summary>
        public IDisposable Subscribe(IObserver<IChatInfo> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        [Serializable]
        private class Unsubscriber : NotifyingDisposable, IListener<INChatInfo>, IDispatchingListener
        {
            private readonly IObserver<IChatInfo> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly IContextThreadDispatcher _dispatcher;

            public Unsubscriber(IObserver<IChatInfo> observer, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
            {
                _observer = observer;
                _repository = repository;
                _dispatcher = dispatcher;

                repository.Subscribe(this);
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            /// <summary>
            /// Items reach the observer one at a time in enumeration order, and an empty batch
            /// sends nothing.
            /// </summary>
            public void Notify(IEnumerable<INChatInfo> ou)
            {
                foreach (var chatInfo in ou)
                {
                    _observer.OnNext(DataObjects.Create(chatInfo));
                }
            }

            public override void Dispose()
            {
                base.Dispose();

                // Unregistration runs synchronously on the WPF application dispatcher thread, and
                // Invoke blocks until it finishes.
                Application.Current.Dispatcher.Invoke(() => 
                {
                   _repository.Unsubscribe(this);
                });
            }
        }

    }
}
