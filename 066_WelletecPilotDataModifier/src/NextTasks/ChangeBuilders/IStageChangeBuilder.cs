/*
 * Stage builder that adds tasks with a type and executor position, returning each task's builder,
 * and sets the initiator.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    public interface IStageChangeBuilder : ICommonChangeBuilder, IChangeHost
    {
        INextTaskChangeBuilder AddTask(Guid taskId, INType type, int executorPosition);
        IStageChangeBuilder SetInitiator(int positionId);
    }
}
