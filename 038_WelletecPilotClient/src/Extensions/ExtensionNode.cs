/*
 * Watches one extension object in the repository and tells the folder node's listener whenever it
 * changes, until disposed.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    internal class ExtensionNode : IObjectsListener, IDisposable
    {
        private readonly IObject _obj;
        private readonly IProjectionsRepository _repository;
        private readonly IExtensionFolderNodeListener _listener;
        private bool _isDisposed;

        // Notified on the dispatcher of the folder node that made it.
        public IContextThreadDispatcher Dispatcher => (_listener as IDispatchingListener)?.Dispatcher;

        public ExtensionNode(IObject obj, IProjectionsRepository repository, IExtensionFolderNodeListener listener)
        {
            _obj = obj;
            _repository = repository;
            _listener = listener;
            repository.Subscribe(new[] { obj.Id }, this);
        }

        public void Dispose()
        {
            _repository.Unsubscribe(new[] {_obj.Id}, this);
            _isDisposed = true;
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Dispose sets this flag, so notifications arriving afterwards are dropped.
            if (_isDisposed)
                return;
            // Every notification, whatever its ids or type, is reported as an update of this
            // extension's own id.
            _listener.OnUpdated(_obj.Id);
        }
    }
}
