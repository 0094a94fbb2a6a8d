/*
 * Read-only stage view model that hides executors, reports itself read-only and refuses new
 * executors, with construction passed to StageViewModel along with a final true argument. It
 * derives from neither the review nor the agreement view model, so GetStageKind maps it to
 * TaskKind.Performing.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages;
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    [Obsolete]
    class EditStageViewModel : StageViewModel
    {
        public EditStageViewModel(IDialogService dialogService, IContextWrapper context, long index, IStageManager stageManager, Guid id) : base(dialogService, context, index, stageManager, id, true)
        {
        }

        protected override bool CanShowExecutors()
        {
            return false;
        }

        protected override bool GetIsReadonly()
        {
            return true;
        }

        protected override bool CanAddExecutors()
        {
            return false;
        }
    }
}
