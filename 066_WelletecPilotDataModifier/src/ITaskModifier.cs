using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// The older task generation's modifier: workflows, stages and tasks of the types "Task_Workflow",
    /// "Task_Stage" and "Task", all sent in one Apply.
    /// </summary>
    public interface ITaskModifier
    {
        INObject NewWorkflow(Guid parentId, string title, string description, IEnumerable<Guid> attachments);

        INObject NewStage(Guid stageId, Guid workflowId, long order);

        ITaskChangeBuilder NewTask(Guid stageId, Guid workflowId, int executorPosition, DateTime deadline, bool withValidationPhase, State state);

        ITaskChangeBuilder EditWorkFlow(Guid workflowId);

        ITaskChangeBuilder EditStage(Guid stageId);

        ITaskChangeBuilder UpdateTask(Guid taskId, int executorPosition);

        ITaskChangeBuilder Edit(Guid id);

        void DeleteStage(Guid workflowId, Guid stageId);

        Guid Apply();
    }
}
