/*
 * Review stage view model that adds no members. Its type alone matters, because GetStageKind tests
 * for it to return TaskKind.Review, and it forwards true as the last base constructor argument.
 */
using System;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    [Obsolete]
    class ReviewStageViewModel : StageViewModel
    {
        public ReviewStageViewModel(IDialogService dialogService, IContextWrapper context, long index, IStageManager stageManager, Guid id) 
            : base(dialogService, context, index, stageManager, id, true)
        {
        }
    }
}
