/*
 * Multi-card item for workflow task cards that keeps the relative-deadline mode consistent across
 * twin controls. When the displayed control is a workflow deadline control, the item listens for
 * changes to its relative flag. It then copies the new value to every twin control of the same
 * type, so editing one card's deadline mode updates the matching controls on all the other cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjectCard.MultiObjectCard;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard.CardControlViewModels;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    public class WorkflowMultiCardControlItem : MultiCardControlItem
    {
        public WorkflowMultiCardControlItem(ObjectCardViewModel sourceObjectCard, INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isReadOnly, IObjectCardViewModelContext viewModelContext, bool editMode)
            : base(sourceObjectCard, attribute, initAttrsSource, type, initValue, isReadOnly, viewModelContext, editMode)
        {
            // The handler is attached only when the displayed control is the workflow deadline
            // type; for other attributes nothing is subscribed.
            var displayCardControlVm = DisplayCardControl as WorkflowItemDeadlineExtendedDateTimeCardControlViewModel;

            if (displayCardControlVm != null)
                displayCardControlVm.WorkflowItemDeadlineViewModel.OnIsRelativeDeadlineChanged += WorkflowItemDeadlineViewModelOnIsRelativeDeadlineChanged;
        }

        private void WorkflowItemDeadlineViewModelOnIsRelativeDeadlineChanged(object sender, EventArgs e)
        {
            // The cast assumes the event is raised by a WorkflowItemDeadlineDateTimeViewModel, as
            // the subscription above arranges.
            var workflowItemDeadlineVm = (WorkflowItemDeadlineDateTimeViewModel)sender;      
           
            foreach (WorkflowItemDeadlineExtendedDateTimeCardControlViewModel cardVM in  _twins.OfType<WorkflowItemDeadlineExtendedDateTimeCardControlViewModel>())
                cardVM.WorkflowItemDeadlineViewModel.IsRelativeDeadline = workflowItemDeadlineVm.IsRelativeDeadline;
        }

    }
}
