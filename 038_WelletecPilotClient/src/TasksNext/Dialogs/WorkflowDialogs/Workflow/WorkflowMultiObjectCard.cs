/*
 * Multi object card over several workflow task cards, sharing one attachments manager across them.
 * Each attribute row is built as a WorkflowMultiCardControlItem, so relative-deadline changes
 * spread to twins. Twin matching follows the base rules, with one exception: responsible controls
 * are paired only between cards whose executors hold the same position.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Controls.ObjectCard.MultiObjectCard;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard.CardControlViewModels;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    public class WorkflowMultiObjectCard : MultiObjectCard
    {
        public WorkflowMultiObjectCard(IViewModelContext viewModelContext, List<ObjectCardViewModel> cards, IAttachmentsManager attachmentsManager) : base(viewModelContext.ObjectCardContext, cards)
        {
            AttachmentsManager = attachmentsManager;
        }

        public IAttachmentsManager AttachmentsManager { get; }

        protected override MultiCardControlItem CreateMultiCardControlItem(ObjectCardViewModel sourceObjectCard, INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type, object initValue, bool isReadOnly, IObjectCardViewModelContext viewModelContext, bool editMode)
        {
            // Supplies the workflow subclass so deadline controls get the relative-flag syncing.
            return new WorkflowMultiCardControlItem(sourceObjectCard, attribute, initAttrsSource, type, initValue, isReadOnly, viewModelContext, editMode);
        }

        protected override ICardControlViewModel GetTwinAttributeCardViewModel(MultiCardControlItem multiCardControlItem, ObjectCardViewModel other)
        {
            var result = base.GetTwinAttributeCardViewModel(multiCardControlItem, other);

            var thisWorkflowVm = multiCardControlItem.SourceObjectCard as WorkflowItemObjectCardViewModel;
            var otherWorkflowVm = other as WorkflowItemObjectCardViewModel;

            // For example, cards for executors at positions 5 and 7 do not share a responsible
            // control, while two cards for position 5 do. If neither card is a workflow card, both
            // sides are null and the base result is kept.
            if (result is TaskResponsibleCardControlViewModel && thisWorkflowVm?.Executor.PositionId != otherWorkflowVm?.Executor.PositionId)
                return null;

            return result;
        }
    }
}
