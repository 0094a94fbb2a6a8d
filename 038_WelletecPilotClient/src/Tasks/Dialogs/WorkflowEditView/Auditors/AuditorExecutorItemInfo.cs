/*
 * Selector-dialog entry for an auditor, built from a position id alone, with null and false passed
 * for the other base arguments.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors
{
    class AuditorExecutorItemInfo : ExecutorItemInfo
    {
        public AuditorExecutorItemInfo (int positionId) : base(positionId, null, false)
        {
            
        }
    }
}
