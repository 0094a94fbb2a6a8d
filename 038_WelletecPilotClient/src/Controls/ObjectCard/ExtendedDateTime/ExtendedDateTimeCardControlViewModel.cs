/*
 * Card control view model that edits a date-time attribute through a lazily created
 * DateTimeViewModel. SetValue pushes the incoming value into that view model first and then stores
 * the value the view model settled on, while Invalidate copies the view model's Deadline back into
 * Value. The class passes itself to the DateTimeViewModel as its invalidator, and its ValidatorId
 * is the attribute name. Hint message changes are forwarded to the date-time view model.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
namespace Welletec.Pilot.Client.Controls.ObjectCard.ExtendedDateTime
{
    using System;
    using System.Collections.Generic;
    using DataClasses;
    using DateTimeView;
    using global::Welletec.Pilot.Common;
    using global::Welletec.Pilot.Client.Common;
    using global::Welletec.Pilot.Client.ObjectCard;

    public class ExtendedDateTimeCardControlViewModel : CardControlViewModel, IDateTimeInvalidator
    {
        /// <summary>
        /// Stays null until DateTimeViewModel is first read.
        /// </summary>
        private DateTimeViewModel _dateTimeViewModel;

        public ExtendedDateTimeCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isReadOnly, IViewModelContext viewModelContext, IObjectCardAutoComplete autoComplete, bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, viewModelContext, autoComplete, editMode)
        {
        }

        /// <summary>
        /// Created on first access, so SetValue, Invalidate or a hint change can each trigger the
        /// creation.
        /// </summary>
        public DateTimeViewModel DateTimeViewModel => _dateTimeViewModel ?? (_dateTimeViewModel = CreateDateTimeViewModel());

        public string ValidatorId => Attribute.Name;

        public void Invalidate()
        {
            Value = DateTimeViewModel.Deadline;
        }

        public override void SetValue(object value)
        {
            var valueAsNullableDateTime = value as DateTime?;
            DateTimeViewModel.Update(valueAsNullableDateTime);

            // The values differ when exactly one of them is null, or when both have values that
            // are unequal. If both are null or equal, the original object is passed on, so a
            // non-DateTime value with a null Deadline reaches the base unchanged.
            var deadlineDiffers = (DateTimeViewModel.Deadline == null) != (valueAsNullableDateTime == null) || DateTimeViewModel.Deadline != null && valueAsNullableDateTime != null && DateTimeViewModel.Deadline.Value != valueAsNullableDateTime.Value;

            base.SetValue(deadlineDiffers ? DateTimeViewModel.Deadline : value);
        }

        public override bool AllowAutoCompleteFill => true;

        protected override void OnHintMessageChanged()
        {
            DateTimeViewModel.HintMessage = HintMessage;
        }

        /// <summary>
        /// Virtual, so a subclass can supply its own date-time view model.
        /// </summary>
        protected virtual DateTimeViewModel CreateDateTimeViewModel()
        {
            // The initial date is the current Value, the third argument is null, read-only state
            // is read through a delegate at each call, and AllowPastDates comes from the
            // attribute's parsed configuration.
            return new DateTimeViewModel(Value as DateTime?, this, null, () => IsReadOnly, Attribute.ParsedConfiguration().DateTimeAttributeConfiguration.AllowPastDates);
        }
    }
}
