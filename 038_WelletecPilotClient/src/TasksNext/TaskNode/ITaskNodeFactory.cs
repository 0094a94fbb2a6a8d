using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    /// <summary>
    /// Makes the tree node that shows a task, a workflow or a workflow stage, for a list and for
    /// the children of a node.
    /// </summary>
    public interface ITaskNodeFactory
    {
        NextTaskTreeNode CreateNode(IObject source, INextTaskDetailsOwner taskDetailsOwner, ITaskFilterController filterController, IEnumerable<HorizontalIndent> horizontalIndents = null);
    }
}
