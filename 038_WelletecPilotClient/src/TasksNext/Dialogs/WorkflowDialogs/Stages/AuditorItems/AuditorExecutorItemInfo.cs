/*
 * Executor info for an auditor, built from a position id alone, with null and false for the other
 * base arguments.
 */
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.AuditorItems
{
    class AuditorExecutorItemInfo : ExecutorItemInfo
    {
        public AuditorExecutorItemInfo(int positionId)
            : base(positionId, null, false)
        {
        }
    }
}
