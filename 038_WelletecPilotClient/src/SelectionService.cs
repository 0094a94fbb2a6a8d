/*
 * Defers selecting an object until the repository reports on it. SelectObject subscribes to the id
 * and records it as pending. Notify matches the reported ids against the pending list. For each
 * match it queues a background UI-dispatcher action that selects the node and unsubscribes, and it
 * drops the id from the list at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    internal class SelectionService : ISelectionService, IObjectsListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly ISelectNode _nodeSelector;
        /// <summary>
        /// Ids of objects still awaiting a repository notification; a duplicate SelectObject call
        /// adds the same id again.
        /// </summary>
        private readonly List<Guid> _selectionTasks = new List<Guid>();

        public SelectionService(IProjectionsRepository repository, ISelectNode nodeSelector, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _nodeSelector = nodeSelector ?? throw new ArgumentNullException(nameof(nodeSelector));
        }

        public void SelectObject(Guid id)
        {
            _repository.Subscribe(new[] { id }, this);
            _selectionTasks.Add(id);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // ToArray copies the matches first because the loop removes items from _selectionTasks
            // while iterating.
            foreach (var currentTask in _selectionTasks.Where(x => ids.Contains(x)).ToArray())
            {
                // Selection and unsubscription run later at Background priority on the
                // application's dispatcher, not on the Dispatcher property exposed to the
                // repository.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    _nodeSelector.SelectNode(currentTask);
                    _repository.Unsubscribe(new[] { currentTask }, this); ;
                }));

                _selectionTasks.Remove(currentTask);
            }
        }
    }
}
