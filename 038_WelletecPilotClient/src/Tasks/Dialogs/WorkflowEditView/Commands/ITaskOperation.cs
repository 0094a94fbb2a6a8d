/*
 * Obsolete internal command over a workflow's agreement stages. CanExecute reports whether it can
 * run, and Execute applies it asynchronously through a task modifier and returns a bool.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::Welletec.Pilot.DataModifier;
    using StageViewModels;

    [Obsolete]
    interface ITaskOperation
    {
        Task<bool> Execute(IEnumerable<StageViewModel> agreementStages, ITaskModifier modifier, Guid workflowId);

        bool CanExecute();
    }
}
