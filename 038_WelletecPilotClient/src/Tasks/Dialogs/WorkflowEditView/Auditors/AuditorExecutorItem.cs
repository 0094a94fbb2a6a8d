/*
 * Executor item for task auditors that adds nothing to ExecutorItem and passes the repository,
 * executors manager and auditor position id straight to its constructor.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors
{
    public class AuditorExecutorItem : ExecutorItem
    {
        public AuditorExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int auditorPositionId)
            : base(repository, executorsManager, auditorPositionId)
        {
        }
    }
}
