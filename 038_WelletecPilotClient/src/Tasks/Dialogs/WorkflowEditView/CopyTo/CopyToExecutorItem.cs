/*
 * Represents one copy-to recipient in the workflow edit dialog as an executor item identified by
 * an auditor position id.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.CopyTo
{
    internal class CopyToExecutorItem : ExecutorItem
    {
        /// <summary>
        /// Passes null as the last base argument.
        /// </summary>
        public CopyToExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int auditorPositionId)
            : base(repository, executorsManager, auditorPositionId, null)
        {
        }
    }
}
