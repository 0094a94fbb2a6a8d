using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    /// <summary>
    /// The executors of one stage, kept in the workflow's list of all stages' executors.
    /// </summary>
    public interface IWorkflowStageOrgUnitItemsCollection : IOrgUnitItemsCollection
    {
        IEnumerable<IOrgUnitItemBase> AllStagesOrgUniteItems { get; }
    }
}
