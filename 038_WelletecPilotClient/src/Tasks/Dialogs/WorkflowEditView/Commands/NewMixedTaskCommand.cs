/*
 * Creates a new mixed workflow through the base command, which builds the workflow object with
 * NewWorkflow. The agreement operation is built once in the constructor, while regular and review
 * operations are built fresh on each Execute. These are keyed to Signing, Regular and Review.
 * Whether the command is enabled depends on the agreement operation alone.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using System;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    [Obsolete]
    sealed class NewMixedTaskCommand : MixedTaskCommand
    {
        private readonly ITaskOperation _agreementOperation;

        public NewMixedTaskCommand(WorkflowViewModelBase model, IDialogService dialogService,
            IContextWrapper context, IMultiSelectManager multiSelectManager) 
            : base(model, dialogService, context, multiSelectManager)
        {
            // The cast requires the model to implement IMixedWorkflowViewModel, otherwise
            // construction throws InvalidCastException.
            _agreementOperation = new NewAgreementTaskOperation((IMixedWorkflowViewModel)_model, 
                _dialogService, _context, _multiSelectManager);
        }

        protected override void InitializeCommands()
        {
            // The same agreement instance is reused on every Execute, so any state it holds
            // carries over between runs.
            _operations[TaskKind.Signing] = _agreementOperation;
            _operations[TaskKind.Regular] = new NewRegularTaskOperation(_model, _context, _dialogService.UiThreadDispatcher);
            _operations[TaskKind.Review] = new NewReviewTaskOperation(_model, _context, _dialogService.UiThreadDispatcher);
        }

        protected override bool CanExecute(object parameter)
        {
            return _agreementOperation.CanExecute();
        }
    }
}
