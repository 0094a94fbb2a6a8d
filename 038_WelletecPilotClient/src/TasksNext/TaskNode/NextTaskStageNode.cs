/*
 * Represents one stage in the task tree: a node that groups task nodes, takes its title from the
 * object's "order" attribute, counts the completed and revoked tasks beneath it, and shows or
 * hides them on request. The constructor reads the initial show flags from the details owner and
 * then calls Invalidate. Invalidate sets the title, reloads the children through the base loader
 * and runs this class's own InvalidateView to recount. Whenever a descendant task's user state is
 * set, that task calls InvalidateView on its nearest stage, so the counts follow state changes.
 */
namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    using global::Welletec.Pilot.Common;
    using Tools;
    using global::Welletec.Pilot.Client.Properties;
    using global::Welletec.Pilot.DataClasses;
    using global::Welletec.Pilot.ClientCore;
    using global::Welletec.Pilot.Client.Common;
    using global::Welletec.Pilot.Client.TasksNext.TasksListBase;
    using global::Welletec.Pilot.Core;
    using Microsoft.Practices.Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using global::Welletec.Pilot.Client.TasksNext.Search;
    using global::Welletec.Pilot.ProjectionsRepository;

    internal sealed class NextTaskStageNode : NextTaskTreeNode
    {
        #region Fields
        private int _completedCount;
        private int _revokedCount;
        private bool _isShowingCompletedTasks;
        private bool _isShowingRevokedTasks;
        private readonly DelegateCommand _toggleCompletedVisibilityCommand;
        private readonly DelegateCommand _toggleRevokedVisibilityCommand;
        #endregion

        #region Ctor
        public NextTaskStageNode(IObject source, IViewModelContext viewModelContext, INextTaskDetailsOwner taskDetailsManager,
            ITaskNodeFactory taskNodeFactory, ITaskFilterController filterController,
            IEnumerable<HorizontalIndent> indents = null)
            : base(source, viewModelContext, taskDetailsManager, taskNodeFactory, indents, filterController, false)
        {
            // Each command applies the current show flag, which this class never flips itself; the
            // flag changes only through the IsShowing... properties.
            _toggleCompletedVisibilityCommand = new DelegateCommand(ToggleCompletedVisibility);
            _toggleRevokedVisibilityCommand = new DelegateCommand(ToggleRevokedVisibility);
            // The details owner stores hiding flags, so they are inverted here; for example,
            // IsHidingRevokedChildren true gives IsShowingRevokedTasks false.
            _isShowingRevokedTasks = !taskDetailsManager.IsHidingRevokedChildren;
            _isShowingCompletedTasks = !taskDetailsManager.IsHidingCompletedChildren;
            // The base constructor does not invalidate, so this call is what loads the children
            // and fills Title and both counts when the node is created.
            Invalidate();
        }
        #endregion Ctor

        public long Order => _storageItem.Source.GetNextTaskStageOrder();

        // Зависит от всех дочерних элементов
        public int CompletedCount
        {
            get { return _completedCount; }
            set
            {
                if (value != _completedCount)
                {
                    _completedCount = value;
                    NotifyOfPropertyChange(nameof(CompletedCount));
                }
            }
        }

        // Зависит от всех дочерних элементов
        public int RevokedCount
        {
            get { return _revokedCount; }
            set
            {
                if (value != _revokedCount)
                {
                    _revokedCount = value;
                    NotifyOfPropertyChange(nameof(RevokedCount));
                }
            }
        }

        /// <summary>
        /// The setter only stores the flag and notifies; task visibility is applied by
        /// ToggleCompletedVisibility, which reads this flag when it runs.
        /// </summary>
        public bool IsShowingCompletedTasks
        {
            get => _isShowingCompletedTasks;
            set
            {
                if (value != _isShowingCompletedTasks)
                {
                    _isShowingCompletedTasks = value;
                    NotifyOfPropertyChange(nameof(IsShowingCompletedTasks));
                }
            }
        }

        public bool IsShowingRevokedTasks
        {
            get => _isShowingRevokedTasks;
            set
            {
                if (value != _isShowingRevokedTasks)
                {
                    _isShowingRevokedTasks = value;
                    NotifyOfPropertyChange(nameof(IsShowingRevokedTasks));
                }
            }
        }

        public ICommand ToggleCompletedVisibilityCommand => _toggleCompletedVisibilityCommand;

        public ICommand ToggleRevokedVisibilityCommand => _toggleRevokedVisibilityCommand;

        #region Overrided
        /// <summary>
        /// Replaces the base refresh rather than extending it, so a stage never takes the object's
        /// title, user state, tooltip, tags or element-book links, only the two counts.
        /// </summary>
        public override void InvalidateView()
        {
            var completed = 0;
            var revoked = 0;
            // Visits this node and every NextTaskTreeNode below it and counts only NextTaskNode
            // instances; a task that is both completed and revoked counts in both totals. For
            // example, three tasks, two completed and one revoked, give CompletedCount 2 and
            // RevokedCount 1.
            this.ForEachNodeRecursive(x =>
            {
                var subTaskNode = x as NextTaskNode;
                if (subTaskNode == null)
                {
                    return;
                }
                if (subTaskNode.UserState.IsCompletionState)
                {
                    completed++;
                }
                if (subTaskNode.UserState.IsRevokedState())
                {
                    revoked++;
                }
            });
            CompletedCount = completed;
            RevokedCount = revoked;
        }

        /// <summary>
        /// Title is set only when the object has an "order" attribute, formatted with
        /// StageFormatString; otherwise the previous title stays. base.Invalidate then reloads the
        /// children, raises SortPropertyChanged and recounts.
        /// </summary>
        protected override void Invalidate()
        {
            DValue attrValue;
            if (StorageItem.Attributes.TryGetValue("order", out attrValue))
            {
                Title = string.Format(Resources.StageFormatString, attrValue.Value);
            }
            base.Invalidate();
        }

        /// <summary>
        /// Replaces the base handler, so element-book link targets play no part for a stage; only
        /// Object notifications are handled.
        /// </summary>
        public override void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            if (notificationType != NotificationType.Object)
            {
                return;
            }
            List<Guid> existChildrenIds = Children.OfType<INextTaskTreeNode>().Select(x => x.StorageItem.Id).ToList();
            // New ids are those that are neither direct children nor the stage itself; for
            // example, ids {stage, childA, X} with childA already present leave {X}.
            List<Guid> newChildrenIds = ids.Except(existChildrenIds).Except(new[] { StorageItem.Id }).ToList();
            if (newChildrenIds.Any())
            {
                // Children are reloaded only once every cached object for the new ids is Loaded;
                // otherwise the notification is dropped, with no reload and no recount.
                if (_repository.GetCachedObjects(newChildrenIds).All(x => x.DataState == DataState.Loaded))
                {
                    Invalidate();
                    return;
                }
            }
            else
            {
                // Only known children or the stage itself changed, so the child list is kept and
                // only the counts are recomputed.
                InvalidateView();
            }
        }
        #endregion Overrided

        # region Toggle visabiliy
        /// <summary>
        /// For each direct task child, finds the completed tasks and sets the visibility of each
        /// one and of all task nodes under it from IsShowingCompletedTasks, then has the child
        /// update its HasChildren.
        /// </summary>
        public void ToggleCompletedVisibility()
        {
            foreach (var stageChild in Children.OfType<NextTaskNode>())
            {
                stageChild.TraverseTaskTreeWithIfFunc(node =>
                {
                    var doTraverseDown = true;
                    var subTaskNode = node as NextTaskNode;
                    if (subTaskNode != null && subTaskNode.UserState.IsCompletionState)
                    {
                        subTaskNode.TraverseTaskTreeWithAction(c =>
                        {
                            var subChild = c as NextTaskNode;
                            if (subChild != null)
                            {
                                subChild.ToggleTaskVisibility(_isShowingCompletedTasks);
                            }
                        });
                        // The inner walk already handled this whole subtree, so descent stops
                        // here; tasks that are not completed keep descending to reach completed
                        // ones deeper down.
                        doTraverseDown = false;
                    }
                    return doTraverseDown;
                });
                stageChild.InvalidateHasChildren();
            }
        }

        /// <summary>
        /// Works the same way as ToggleCompletedVisibility, but matches revoked tasks and applies
        /// IsShowingRevokedTasks.
        /// </summary>
        public void ToggleRevokedVisibility()
        {
            foreach (var stageChild in Children.OfType<NextTaskNode>())
            {
                stageChild.TraverseTaskTreeWithIfFunc(node =>
                {
                    var doTraverseDown = true;
                    var subTaskNode = node as NextTaskNode;
                    if (subTaskNode != null && subTaskNode.UserState.IsRevokedState())
                    {
                        subTaskNode.TraverseTaskTreeWithAction(c =>
                        {
                            var subChild = c as NextTaskNode;
                            if (subChild != null)
                            {
                                subChild.ToggleTaskVisibility(_isShowingRevokedTasks);
                            }
                        });
                        doTraverseDown = false;
                    }
                    return doTraverseDown;
                });
                stageChild.InvalidateHasChildren();
            }
        }
        #endregion Toggle visabiliy
    }
}
