/*
 * Finds the task folder for the current month by walking three levels of the task tree: the root
 * with DObject.TaskRootId, its year folders, then that year's month folders. Each level is fetched
 * by a new low-priority ObjectsLoader, whose callback starts the next load. At each level, child
 * ids are narrowed by the type filter, and folders are picked by their Name attribute. The outcome
 * reaches the caller through the handlers stored by Load, posted with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks
{
    internal class TaskWorkflowFolderLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ITypeFilter _filter;

        private Action<IObject> _childrenLoadedHandler;
        private Action _loadFailedHandler;

        /// <summary>
        /// Builds a TasksTypeFilter from the repository and dispatcher, while the other constructor
        /// accepts any filter. Only repository is checked for null.
        /// </summary>
        public TaskWorkflowFolderLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _filter = new TasksTypeFilter(_repository, dispatcher);
        }

        public TaskWorkflowFolderLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, ITypeFilter filter)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _filter = filter;
        }

        public void Load(Action<IObject> childrenLoadedHandler, Action loadFailedHandler)
        {
            // The handlers are kept in fields for the chained callbacks. Calling Load again before
            // an earlier walk ends therefore replaces the handlers that walk will call.
            _childrenLoadedHandler = childrenLoadedHandler;
            _loadFailedHandler = loadFailedHandler;
            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Low);
            loader.Load(new[] { DObject.TaskRootId }, RootLoaded, loadFailedHandler);
        }

        private void RootLoaded(IEnumerable<IObject> roots)
        {
            var root = roots.FirstOrDefault();
            // If no root comes back, the walk stops without calling either handler.
            if (root == null) return;
            var yearIds = root.Children.Filter(_filter).ToList();
            if (!yearIds.Any())
            {
                _dispatcher.BeginInvoke(() => { _loadFailedHandler(); });
                return;
            }
            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Low);
            // The caller's failure handler is passed for the year and month loads as well.
            loader.Load(yearIds, RootChildrenLoaded, _loadFailedHandler);
        }

        private void RootChildrenLoaded(IEnumerable<IObject> children)
        {
            // The year comes from UTC and is written with the invariant culture, so the folder
            // must be named with the plain four-digit number.
            var nowYear = DateTime.UtcNow.Year.ToString(CultureInfo.InvariantCulture);
            var yearFolder = GetTaskFolder(children, nowYear);
            if (yearFolder == null)
            {
                _dispatcher.BeginInvoke(() => { _loadFailedHandler(); });
                return;
            }
            var monthIds = yearFolder.Children.Filter(_filter).ToList();
            if (!monthIds.Any())
            {
                _dispatcher.BeginInvoke(() => { _loadFailedHandler(); });
                return;
            }
            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Low);
            loader.Load(monthIds, MonthFoldersLoaded, _loadFailedHandler);
        }

        private void MonthFoldersLoaded(IEnumerable<IObject> monthFolders)
        {
            // Month numbers carry no leading zero, so in March the folder must be named "3", not
            // "03".
            var nowMonth = DateTime.UtcNow.Month.ToString(CultureInfo.InvariantCulture);
            var monthFolder = GetTaskFolder(monthFolders, nowMonth);
            if (monthFolder == null)
            {
                _dispatcher.BeginInvoke(() => { _loadFailedHandler(); });
                return;
            }
            _dispatcher.BeginInvoke(() => { _childrenLoadedHandler(monthFolder); });
        }

        private IObject GetTaskFolder(IEnumerable<IObject> children, string name)
        {
            foreach (var child in children)
            {
                // string.Equals(object) is used, so only a string attribute value that matches
                // exactly and case-sensitively counts. The first match wins.
                if (child.Attributes.TryGetValue("Name", out var attrValue) && name.Equals(attrValue.Value))
                    return child;
            }
            return null;
        }
    }
}
