/*
 * A task executor item for an auditor position; it adds nothing to TaskExecutorItem, and it is a
 * distinct type that AuditorsViewModel selects with OfType.
 */
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.AuditorItems
{
    public class AuditorExecutorItem : TaskExecutorItem
    {
        public AuditorExecutorItem(IObjectCardViewModelContext context,
            IExecutorsManager executorsManager, int auditorPositionId)
            : base(context, executorsManager, auditorPositionId)
        {
        }
    }
}
