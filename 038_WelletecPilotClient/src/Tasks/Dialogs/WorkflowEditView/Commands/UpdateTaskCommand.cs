/*
 * Edits the regular stages of an existing workflow by registering an update operation under
 * Regular only. Stages of any other kind are ignored by Execute. Changes go to the passed
 * workflow's Source. The enabled check uses the operation built in the constructor.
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
    sealed class UpdateTaskCommand : MixedTaskCommand
    {
        private readonly IObject _workflow;
        private readonly ITaskOperation _operation;

        public UpdateTaskCommand(WorkflowViewModelBase model, IObject workflow, 
            IDialogService dialogService, IContextWrapper context) : base(model, dialogService, context, null)
        {
            _workflow = workflow;
            _operation = new UpdateTaskOperation(_model, _context.GetRepository(), _workflow);
        }

        protected override void InitializeCommands()
        {
            // A new instance is built on each Execute, separate from _operation, which CanExecute
            // consults.
            _operations[TaskKind.Regular] = new UpdateTaskOperation(_model, _context.GetRepository(), _workflow);
        }

        protected override INObject GetWorkflow(ITaskModifier modifier)
        {
            return _workflow.Source;
        }

        protected override bool CanExecute(object parameter)
        {
            return _operation.CanExecute();
        }
    }
}
