/*
 * Watches one repository object and repository metadata, and asks a parent node to reload its
 * children when either changes and the object then satisfies the filter. The constructor
 * subscribes to both. Dispose unsubscribes and drops the parent, after which no reload can reach
 * it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;

namespace Welletec.Pilot.Client.Controls
{
    public class FilteredObjectNode : IObjectsListener, IDispatchingListener, IListener<INMetadata>, IDisposable
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IObjectFilter _filter;
        private readonly IObject _storageItem;

        private NodeViewModel _parent;

        public FilteredObjectNode(IViewModelContext viewModelContext, IObject storageItem, NodeViewModel parent, IObjectFilter filter)
        {
            _repository = viewModelContext.Context.GetRepository();
            _dispatcher = viewModelContext.DialogService.UiThreadDispatcher;
            _storageItem = storageItem;
            _parent = parent;
            _filter = filter;
            
            _repository.Subscribe(new[] { _storageItem.Id }, this);
            _repository.Subscribe(this);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        private void CheckObjectFilter()
        {
            // A null parent (after Dispose) or a non-matching object triggers nothing.
            if (_parent != null && _filter.ObjectMatches(_storageItem))
            {
                _parent.ReloadChildren();
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Initial notifications are ignored, so subscribing alone does not cause a reload.
            if (notificationType == NotificationType.Initial)
            {
                return;
            }

            CheckObjectFilter();
        }

        public void Notify(IEnumerable<INMetadata> e)
        {
            CheckObjectFilter();
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Undoes both subscriptions made in the constructor, with the same id array shape and
            // listener.
            _repository.Unsubscribe(new[] { _storageItem.Id }, this);
            _repository.Unsubscribe(this);
            _parent = null;
        }
        #endregion
    }
}
