/*
 * Extends the common modifier with stage and task creation, matching the same methods on
 * INextTaskModifier, and also exposes changes.
 */
using System;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.DataModifier.NextTasks
{
    public interface IWorkflowModifier: ICommonModifier, IProvideChanges
    {
        IStageChangeBuilder CreateStage(int order, Guid parentId, INType stageType);

        INextTaskChangeBuilder CreateTask(Guid taskId, INType type, Guid parentId);
    }
}
