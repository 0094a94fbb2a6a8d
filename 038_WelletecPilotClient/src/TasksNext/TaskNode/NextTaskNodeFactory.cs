using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    /// <summary>
    /// Picks the node class by the object's type: a workflow stage gets a stage node, a workflow a
    /// workflow node, any other task a task node. Task and workflow nodes offer the popup commands
    /// of their tags; stage nodes do not.
    /// </summary>
    public class NextTaskNodeFactory : ITaskNodeFactory
    {
        private readonly IViewModelContext _viewModelContext;

        public NextTaskNodeFactory(IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
        }

        public NextTaskTreeNode CreateNode(IObject source, INextTaskDetailsOwner taskDetailsOwner, ITaskFilterController filterController, IEnumerable<HorizontalIndent> horizontalIndents = null)
        {
            if (source.Type.IsWorkflowStageType())
                return new NextTaskStageNode(source, _viewModelContext, taskDetailsOwner, this, filterController, horizontalIndents);

            if (source.Type.IsWorkflowType())
                return new NextTaskWorkflowNode(source, _viewModelContext, taskDetailsOwner, this, filterController, true, horizontalIndents);

            return new NextTaskNode(source, _viewModelContext, taskDetailsOwner, this, horizontalIndents, filterController, true);
        }
    }
}
