/*
 * Workflow editor for creating a new task: it starts with one regular stage, turns off adding and
 * deleting stages, and submits through the new-task command.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [global::System.Obsolete]
    internal sealed class NewWorkflowViewModel : WorkflowViewModelBase
    {
        public NewWorkflowViewModel(IViewModelContext viewModelContext)
            : base(viewModelContext, Guid.Empty)
        {
            _submitCommand = new NewRegularTaskCommand(this, viewModelContext.DialogService, _context);

            AddStage(TaskKind.Regular); // первичное создание

            // Both commands are nulled after the first stage exists; InvalidateCommandsState
            // tolerates a null add command.
            AddStageCommand = null;
            DeleteStageCommand = null;
        }

        public override bool CanAddStages => false;

        public override string Title => string.Format(LocalizationResources.NewTaskDialogCaption, base.Title);

        public override string SubmitCommandCaption => LocalizationResources.GiveTaskButtonCaption;
    }
}
