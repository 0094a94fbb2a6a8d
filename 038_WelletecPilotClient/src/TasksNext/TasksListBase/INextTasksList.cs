using System;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    /// <summary>
    /// A task list that a dialog can point at the task it has just created.
    /// </summary>
    public interface INextTasksList
    {
        /// <summary>
        /// Selects the node of the task with this id; false while the list holds no such node.
        /// </summary>
        bool SelectNode(Guid id);
    }
}
