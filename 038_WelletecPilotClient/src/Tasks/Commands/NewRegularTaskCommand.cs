/*
 * Exposes regular-task creation as a mixed-task command: the constructor builds one regular-task
 * operation from the base class's model, context and UI dispatcher, InitializeCommands registers
 * it under TaskKind.Regular, and CanExecute defers to it.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations;
using Welletec.Pilot.DataClasses;
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    [Obsolete]
    internal sealed class NewRegularTaskCommand : MixedTaskCommand
    {
        private readonly ITaskOperation _operation;
     
        public NewRegularTaskCommand(WorkflowViewModelBase model, IDialogService dialogService, IContextWrapper context)
            : base(model, dialogService, context, null)
        {
            // _model, _context and _dialogService are set by the base constructor, which runs
            // before this body.
            _operation = new NewRegularTaskOperation(_model, _context, _dialogService.UiThreadDispatcher);
        }

        protected override void InitializeCommands()
        {
            _operations[TaskKind.Regular] = _operation;
        }
        
        protected override bool CanExecute(object parameter)
        {
            // The command's availability is exactly the operation's own check.
            return _operation.CanExecute();
        }
    }
}
