/*
 * Shows a workflow as a task tree node that starts expanded or collapsed per the owner's setting,
 * and on object notifications calls Invalidate for unknown ids or InvalidateView for known ones.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    internal sealed class NextTaskWorkflowNode : NextTaskTreeNode, IChildWatcher
    {
        public NextTaskWorkflowNode(IObject source, IViewModelContext viewModelContext, INextTaskDetailsOwner taskDetailsManager, ITaskNodeFactory taskNodeFactory, ITaskFilterController filterController, bool enablePopupCommands, IEnumerable<HorizontalIndent> indents = null)
            : base(source, viewModelContext, taskDetailsManager, taskNodeFactory, indents, filterController, enablePopupCommands)
        {
            // Workflows start expanded unless the details owner asks for collapsed ones.
            ShowChildren = !taskDetailsManager.ShowWorkflowsCollapsed;
            Invalidate();
        }

        public override void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            if (notificationType != NotificationType.Object)
                return;

            var childIds = Children.OfType<ClientCore.INextTaskTreeNode>().Select(x => x.StorageItem.Id).ToList();
            // Drops current child ids and this node's own id; ids {A, self} with child A leaves
            // nothing new.
            var newIds = ids.Except(childIds).Except(new[] { StorageItem.Id }).ToList();
            if (newIds.Any())
            {
                // Only when every new cached object is loaded; otherwise it returns without
                // refreshing.
                if (_repository.GetCachedObjects(newIds).All(x => x.DataState == DataState.Loaded))
                    Invalidate();

                return;
            }

            // Reached when every id is a child or this node.
            InvalidateView();
        }
    }
}
