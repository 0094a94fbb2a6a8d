/*
 * Edits the review stages of an existing workflow through one review operation keyed to Review.
 * The changes go to the passed workflow's Source. The command is enabled exactly when that
 * operation allows it.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    [Obsolete]
    sealed class UpdateReviewTaskCommand : MixedTaskCommand
    {
        private readonly ITaskOperation _operation;
        private readonly IObject _workflow;

        public UpdateReviewTaskCommand(WorkflowViewModelBase model, IObject workflow, 
            IDialogService dialogService, IContextWrapper context) : base(model, dialogService, context, null)
        {
            _workflow = workflow;
            _operation = new UpdateReviewTaskOperation(_model, _context.GetRepository(), _workflow);
        }

        protected override void InitializeCommands()
        {
            // Registers the instance built in the constructor, so CanExecute and Execute consult
            // the same operation.
            _operations[TaskKind.Review] = _operation;
        }

        protected override bool CanExecute(object parameter)
        {
            return _operation.CanExecute();
        }

        protected override INObject GetWorkflow(ITaskModifier modifier)
        {
            return _workflow.Source;
        }
    }
}
