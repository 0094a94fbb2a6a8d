/*
 * Builds the dialog model for a regular task copied from an existing object, limited to a single
 * stage. The constructor converts the source into a task, loads its tags, adds one regular stage
 * and fills in the task details. It then disables stage editing by nulling the add and delete
 * commands, and CanAddStages always returns false.
 */
using System;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    internal sealed class CopyWorkflowViewModel : CopyWorkflowViewModelBase
    {
        public CopyWorkflowViewModel(IViewModelContext viewModelContext, IObject source)
            : base(viewModelContext, source.Id)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            _submitCommand = new NewRegularTaskCommand(this, _dialogService, _context);

            if (_attachmentsManager != null)
            {
                // Only the collection-change handler is detached here, and the base manager is
                // kept.
                _attachmentsManager.Attachments.CollectionChanged -= CollectionChanged;
            }

            var task = source.ToTask();

            LoadTags(task);
            Invalidate();

            AddStage(TaskKind.Regular);
            SetTaskDetails(task);

            // Together with CanAddStages returning false, clearing both commands keeps the dialog
            // at the one stage added above.
            AddStageCommand = null;
            DeleteStageCommand = null;
        }

        public override bool CanAddStages
        {
            get { return false; }
        }

        public override string SubmitCommandCaption
        {
            get { return LocalizationResources.GiveTaskButtonCaption; }
        }

        public override string Title
        {
            get { return string.Format(LocalizationResources.NewTaskDialogCaption, base.Title); }
        }
    }
}
