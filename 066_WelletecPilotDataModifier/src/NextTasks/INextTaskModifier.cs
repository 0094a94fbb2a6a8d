/*
 * Entry point for building tasks, workflows and stages: create and edit calls return builders,
 * changes are exposed through IProvideChanges, and Apply returns a Guid.
 */
using System;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.DataModifier.NextTasks
{
    public interface INextTaskModifier : IProvideChanges
    {
        INextTaskChangeBuilder CreateTask(Guid taskId, INType type, Guid parentId);

        INextTaskChangeBuilder EditTask(Guid taskId);

        IWorkflowChangeBuilder CreateWorkflow(Guid workflowId, INType type, Guid parentId);

        IWorkflowChangeBuilder EditWorkflow(Guid id);

        IStageChangeBuilder CreateStage(int order, Guid parentId, INType stageType);

        Guid Apply();
    }
}
