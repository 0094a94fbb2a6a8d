/*
 * Immutable value holders that describe an executor to be created. ExecutorItemInfo adds a
 * deadline and a relative-deadline flag to the position id kept by the base class.
 * WorkflowExecutorItemInfo also carries the task type and stage type. Every value is fixed at
 * construction and exposed through get-only properties.
 */
using System;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems
{
    public class ExecutorItemInfo : OrgUnitItemInfo
    {
        public ExecutorItemInfo(int positionId, DateTime? deadline, bool isRelativeDeadline) : base(positionId)
        {
            Deadline = deadline;
            IsRelativeDeadline = isRelativeDeadline;
        }

        public DateTime? Deadline { get; }
        public bool IsRelativeDeadline { get; }
    }

    public class WorkflowExecutorItemInfo : ExecutorItemInfo
    {
        public WorkflowExecutorItemInfo(int positionId, DateTime? deadline, bool isRelativeDeadline, INType taskType, INType stageType) : base(positionId, deadline, isRelativeDeadline)
        {
            TaskType = taskType;
            StageType = stageType;
        }

        public INType TaskType { get; }
        public INType StageType { get; }
    }
}
