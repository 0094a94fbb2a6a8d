/*
 * Watches one repository object: the constructor subscribes to its id, each notification is passed
 * to the listener as an update for that id, and Dispose unsubscribes and stops forwarding.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Common.ObjectsWatcher
{
    internal class ObservableNode : IObjectsListener, IDispatchingListener, IDisposable
    {
        private readonly IObject _obj;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly IObservableFolderNodeListener _listener;
        private bool _isDisposed;

        public ObservableNode(IObject obj, IProjectionsRepository repository, IObservableFolderNodeListener listener, IContextThreadDispatcher dispatcher)
        {
            _obj = obj;
            _dispatcher = dispatcher;
            _repository = repository;
            _listener = listener;

            // All fields are set before subscribing, so a notification delivered right away
            // already has a listener to reach.
            repository.Subscribe(new[] { obj.Id }, this);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Dispose()
        {
            _repository.Unsubscribe(new[] { _obj.Id }, this);
            _isDisposed = true;
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Drops notifications that arrive after Dispose has run.
            if (_isDisposed)
            {
                return;
            }

            // The notified ids and type are ignored; the listener always gets this node's own id.
            _listener.OnUpdated(_obj.Id);
        }
    }
}
