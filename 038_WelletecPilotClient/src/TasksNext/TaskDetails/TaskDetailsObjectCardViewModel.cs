using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskDetails
{
    public class TaskDetailsObjectCardViewModel : TaskObjectCardViewModel
    {
        private bool _allowRelativeDeadline;

        public TaskDetailsObjectCardViewModel(IObjectCardViewModelContext viewModelContext, IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFill, Guid[] initialAttachments) : base(viewModelContext, attachmentToTaskAutoFill, initialAttachments)
        {
        }

        /// <summary>
        /// The flag must be stored before the base card is built, because building it creates the
        /// deadline control that reads it.
        /// </summary>
        public void CreateCard(INType type, IObject editedObject, IObject parent, bool allowRelativeDeadline, bool isReadOnly)
        {
            _allowRelativeDeadline = allowRelativeDeadline;
            base.CreateCard(type, editedObject.Id, editedObject, parent, isReadOnly);
        }

        protected override ExtendedDateTimeCardControlViewModel CreateDeadlineCardControlViewModel(
            INAttribute attribute, 
            IReadOnlyDictionary<string, DValue> initAttrsSource, 
            INType type,
            object initValue, 
            bool isEditMode, 
            bool isReadOnlyAttribute)
        {
            // A missing key or a null value gives no relative deadline.
            var relativeDeadline = initAttrsSource.TryGetValue("relativeDeadlineDays", out var relativeDeadlineValue)
                ? DeadlineSplit.Parse(relativeDeadlineValue?.StrValue)
                : null;
            var relativeDeadlineWorkingDaysCount = initAttrsSource.TryGetValue("wdRelativeDeadline", out var relativeDeadlineWorkingDaysCountValue) 
                ? relativeDeadlineWorkingDaysCountValue?.IntValue 
                : null;

            // Either a relative split or a working-day count marks the deadline as relative.
            var relativeDeadlineHasDays = relativeDeadline != null || relativeDeadlineWorkingDaysCount != null;

            if (relativeDeadline != null)
            {
                // A relative deadline overrides the passed initial value with one computed from
                // now.
                initValue = DeadlineSplitCalculator.GetNewDeadlineFromNow(relativeDeadline);
            }
            
            var deadlineViewModel = new WorkflowItemDeadlineExtendedDateTimeCardControlViewModel(
                attribute, 
                initAttrsSource, 
                type,
                initValue, 
                isReadOnlyAttribute, 
                _viewModelContext, 
                this,
                this,
                this, 
                isEditMode,
                relativeDeadlineHasDays,
                _allowRelativeDeadline);

            // Push the initial value through the change handler by hand; the handler is attached
            // afterwards, so it runs once here and not twice.
            if (deadlineViewModel.Value != null)
            {
                DeadlineCardControlViewModelValueChanged(deadlineViewModel,
                    new ValueChangedEventArgs(null, deadlineViewModel.Value, attribute));
            }

            deadlineViewModel.ValueChanged += DeadlineCardControlViewModelValueChanged;

            // Working days are applied after the handler is attached, so the resulting change goes
            // through DeadlineCardControlViewModelValueChanged.
            if (relativeDeadlineWorkingDaysCount != null)
            {
                deadlineViewModel.DateTimeViewModel.SetDeadlineInWorkingDays(relativeDeadlineWorkingDaysCount.Value);
            }

            return deadlineViewModel;
        }
    }
}
