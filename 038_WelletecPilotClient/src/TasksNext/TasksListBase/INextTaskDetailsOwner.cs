namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    /// <summary>
    /// The list that shows a task node: the node tells it when the selected task changed, and
    /// reads from it how child nodes are shown.
    /// </summary>
    public interface INextTaskDetailsOwner
    {
        bool IsHidingRevokedChildren { get; }
        bool IsHidingCompletedChildren { get; }
        bool ShowWorkflowsCollapsed { get; }

        void UpdateTaskToolbar();
        void UpdateTaskDetails();
    }
}
