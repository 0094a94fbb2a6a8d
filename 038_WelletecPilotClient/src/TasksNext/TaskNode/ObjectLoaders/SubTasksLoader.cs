using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskNode.ObjectLoaders
{
    /// <summary>
    /// Shows the children of a task node's object as nodes below it: nodes whose object is no
    /// longer a child are disposed and dropped, and the new children are loaded and added through
    /// the factory, in the order the object lists them, one indent step deeper than the owner; an
    /// owner that watches its children is subscribed to their objects.
    /// The root node (no object) and nodes made without a factory have no children to load.
    /// </summary>
    internal class SubTasksLoader : ISubTasksLoader
    {
        private readonly ISubTaskOwner _owner;
        private readonly IViewModelContext _viewModelContext;
        private readonly INextTaskDetailsOwner _taskDetailsOwner;
        private readonly ITaskNodeFactory _taskNodeFactory;
        private readonly ITaskFilterController _filterController;
        private int _reloadVersion;
        private List<Guid> _watchedIds = new List<Guid>();

        public SubTasksLoader(ISubTaskOwner owner, IViewModelContext viewModelContext, INextTaskDetailsOwner taskDetailsOwner,
            ITaskNodeFactory taskNodeFactory, ITaskFilterController filterController)
        {
            _owner = owner;
            _viewModelContext = viewModelContext;
            _taskDetailsOwner = taskDetailsOwner;
            _taskNodeFactory = taskNodeFactory;
            _filterController = filterController;
        }

        public void ReloadChildren()
        {
            if (_owner.StorageItem == null || _taskNodeFactory == null)
                return;

            var childIds = _owner.StorageItem.Children.Select(x => x.ObjectId).ToList();
            WatchChildren(childIds);
            var children = (IList)_owner.Children;
            foreach (var stale in _owner.Children.OfType<ClientCore.INextTaskTreeNode>().Where(x => !childIds.Contains(x.StorageItem.Id)).ToList())
            {
                stale.Dispose();
                children.Remove(stale);
            }

            var shownIds = new HashSet<Guid>(_owner.Children.OfType<ClientCore.INextTaskTreeNode>().Select(x => x.StorageItem.Id));
            var newIds = childIds.Where(x => !shownIds.Contains(x)).ToList();
            if (!newIds.Any())
                return;

            // Only the latest reload may add nodes, so two overlapping loads do not add a child
            // twice.
            var version = ++_reloadVersion;
            var dispatcher = _viewModelContext.DialogService.UiThreadDispatcher;
            var loader = new ClientCore.ObjectsLoader(_viewModelContext.Context.GetRepository(), _viewModelContext.ConnectionListener, dispatcher);
            loader.Load(newIds, objects =>
            {
                if (version != _reloadVersion)
                    return;

                var loaded = objects.ToDictionary(x => x.Id);
                var shown = new HashSet<Guid>(_owner.Children.OfType<ClientCore.INextTaskTreeNode>().Select(x => x.StorageItem.Id));
                var indents = _owner.GetHorizontalIndents().Concat(new[] { new HorizontalIndent() }).ToList();
                foreach (var id in newIds)
                {
                    if (shown.Contains(id) || !loaded.TryGetValue(id, out var child))
                        continue;

                    children.Add(_taskNodeFactory.CreateNode(child, _taskDetailsOwner, _filterController, indents));
                }
            });
        }

        /// <summary>
        /// A watching owner is subscribed to its current children's objects, and unsubscribed from
        /// those that are no longer its children.
        /// </summary>
        private void WatchChildren(List<Guid> childIds)
        {
            if (!(_owner is IChildWatcher watcher))
                return;

            var repository = _viewModelContext.Context.GetRepository();
            repository.Unsubscribe(_watchedIds.Except(childIds).ToList(), watcher);
            repository.Subscribe(childIds.Except(_watchedIds).ToList(), watcher);
            _watchedIds = childIds;
        }
    }
}
