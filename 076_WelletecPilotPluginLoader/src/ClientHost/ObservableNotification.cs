/*
 * Streams repository notifications of one NotificationKind to plugin observers. Each Subscribe
 * call registers a private Unsubscriber as a notification listener on the repository. Every batch
 * it receives is filtered by kind, and each matching item is converted with DataObjects.Create and
 * passed to OnNext. Nothing already stored is replayed at subscription; only notifications that
 * arrive afterwards are delivered. The optional dispatcher is stored and exposed through
 * IDispatchingListener, and disposing a handle removes that listener from the repository.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class ObservableNotification : NotifyingDisposable, IObservable<INotification>
    {
        private readonly IProjectionsRepository _repository;
        private readonly NotificationKind _kind;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableNotification(IProjectionsRepository repository, NotificationKind kind, IContextThreadDispatcher dispatcher = null)
        {
            _repository = repository;
            _kind = kind;
            _dispatcher = dispatcher;
        }

        public IDisposable Subscribe(IObserver<INotification> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _kind, _dispatcher));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        private class Unsubscriber : NotifyingDisposable, IListener<INNotification>, IDispatchingListener
        {
            private readonly IObserver<INotification> _observer;
            private readonly IProjectionsRepository _repository;
            private readonly NotificationKind _kind;
            private readonly IContextThreadDispatcher _dispatcher;

            public Unsubscriber(IObserver<INotification> observer, IProjectionsRepository repository, NotificationKind kind, IContextThreadDispatcher dispatcher = null)
            {
                _observer = observer;
                _repository = repository;
                _kind = kind;
                _dispatcher = dispatcher;
                repository.Subscribe(this);
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void Notify(System.Collections.Generic.IEnumerable<INNotification> notifications)
            {
                foreach (var notification in notifications)
                {
                    // Unknown kinds are dropped before the comparison, so an instance built for
                    // NotificationKind.Unknown never passes anything on.
                    var kind = notification.GetNotificationKind();
                    if (kind == NotificationKind.Unknown)
                        continue;

                    // For a subscriber of kind K, a batch holding one K item, one item of another
                    // kind and one Unknown item yields a single OnNext.
                    if (_kind == kind)
                    {
                        _observer.OnNext(DataObjects.Create(notification));
                    }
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
