/*
 * Workflow builder that adds stages by type, returning each stage's builder, and sets the
 * initiator.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    public interface IWorkflowChangeBuilder : ICommonChangeBuilder, IChangeHost
    {
        IStageChangeBuilder AddStage(INType type);
        IWorkflowChangeBuilder SetInitiator(int positionId);
    }
}
