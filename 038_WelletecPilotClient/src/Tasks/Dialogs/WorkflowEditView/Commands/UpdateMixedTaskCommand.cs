/*
 * Edits an existing mixed workflow that is passed in. GetWorkflow returns that workflow's Source,
 * so operations keyed to Signing, Regular and Review change it rather than creating a new one. The
 * agreement operation is built once in the constructor. Regular and review operations are rebuilt
 * on each Execute.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    [Obsolete]
    sealed class UpdateMixedTaskCommand : MixedTaskCommand
    {
        private readonly IObject _workflow;
        private readonly ITaskOperation _agreementOperation;
        private readonly ITaskOperation _regularTaskOperation;

        public UpdateMixedTaskCommand(WorkflowViewModelBase model, IObject workflow, IDialogService dialogService, 
            IContextWrapper context, IMultiSelectManager multiSelectManager) 
            : base(model, dialogService, context, multiSelectManager)
        {
            _workflow = workflow;
            // The agreement operation gets the multi-select manager, which the update operations
            // below do not take.
            _agreementOperation = new UpdateAgreementTaskOperation(_model, _dialogService, _context, _workflow, _multiSelectManager);
            _regularTaskOperation = new UpdateTaskOperation(_model, _context.GetRepository(), _workflow);
        }

        protected override void InitializeCommands()
        {
            _operations[TaskKind.Signing] = _agreementOperation;
            // Regular and Review each get a separate instance, built from the same model,
            // repository and workflow.
            _operations[TaskKind.Regular] = new UpdateTaskOperation(_model, _context.GetRepository(), _workflow);
            _operations[TaskKind.Review] = new UpdateTaskOperation(_model, _context.GetRepository(), _workflow);
        }

        protected override INObject GetWorkflow(ITaskModifier modifier)
        {
            return _workflow.Source;
        }

        protected override bool CanExecute(object parameter)
        {
            // The enabled check follows the stage mix: with any signing stage the agreement
            // operation decides, otherwise _regularTaskOperation decides. For example, a workflow
            // with only Review stages is judged by _regularTaskOperation.
            if (_model.Stages.Any(s => s.GetStageKind() == TaskKind.Signing))
                return _agreementOperation.CanExecute();
            return _regularTaskOperation.CanExecute();
        }
    }
}
