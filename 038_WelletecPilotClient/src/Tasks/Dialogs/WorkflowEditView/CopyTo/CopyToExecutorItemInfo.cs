/*
 * Describes a copy-to entry by position id alone, passing null and false for the other base
 * arguments.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.CopyTo
{
    internal class CopyToExecutorItemInfo : ExecutorItemInfo
    {
        public CopyToExecutorItemInfo(int positionId)
            : base(positionId, null, false)
        {
        }
    }
}
