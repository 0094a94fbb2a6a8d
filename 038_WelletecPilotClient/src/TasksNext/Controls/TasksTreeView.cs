/*
 * Tree view for tasks in which the user may collapse only workflow and task nodes, and whole
 * branches can be expanded recursively.
 */
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.TasksNext.Controls
{
    class TasksTreeView : TreeView
    {
        protected override bool CanUserCollapseItems(ITreeNode selectedNodeItem)
        {
            return selectedNodeItem is NextTaskWorkflowNode || selectedNodeItem is NextTaskNode;
        }

        protected override bool AllowRecursiveBranchExpansion => true;
    }
}
