using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    /// <summary>
    /// One executor of a workflow stage: the task the workflow creates for a position, with its
    /// card and deadline.
    /// </summary>
    public interface IWorkflowExecutorItem
    {
        Guid CurrentTaskId { get; }
        int PositionId { get; }
        INType TaskType { get; }
        IWorkflowItemObjectCardViewModel TaskCard { get; }
        int? DeadlineDays { get; }
        bool IsRelativeDeadline { get; }
        bool HasCalendarSource { get; }
    }
}
