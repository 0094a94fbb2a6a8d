using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime
{
    /// <summary>
    /// Card field that edits a date (a task's deadline) through a DateTimeViewModel built on first
    /// use, and takes the date back into the card value when the date view changes it.
    /// </summary>
    public class ExtendedDateTimeCardControlViewModel : CardControlViewModel, IDateTimeViewModelHost
    {
        private DateTimeViewModel _dateTimeViewModel;

        public ExtendedDateTimeCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type,
            object initValue, bool isReadOnly, InheritedAttributeInfo inheritedAttributeInfo, IObjectCardViewModelContext viewModelContext,
            IObjectCardAutoFill autoFill, IAttributeValueChangedNotifier attributeValueChangedNotifier, IChildDialogOpenOwner childDialogOpenOwner,
            bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill,
                attributeValueChangedNotifier, childDialogOpenOwner, editMode)
        {
        }

        /// <summary>
        /// Built on first access from the value the field holds then.
        /// </summary>
        public DateTimeViewModel DateTimeViewModel => _dateTimeViewModel ?? (_dateTimeViewModel = CreateDateTimeViewModel());

        public string HostId => Attribute.Name;

        public override bool AllowAutoCompleteFill => true;

        /// <summary>
        /// The date view changed the deadline: it becomes the field's value.
        /// </summary>
        public void Invalidate()
        {
            Value = DateTimeViewModel.Deadline;
        }

        /// <summary>
        /// The value goes to the date view first; when the view settles on another date, that
        /// date is stored instead.
        /// </summary>
        public override void SetValue(object value)
        {
            var date = value as DateTime?;
            DateTimeViewModel.Update(date);
            base.SetValue(DateTimeViewModel.Deadline != date ? DateTimeViewModel.Deadline : value);
        }

        /// <summary>
        /// An empty date filled automatically gets today's end (23:59:59), not the current moment.
        /// </summary>
        public void SetTodaysEndValue()
        {
            DateTimeViewModel.SetDeadLine(DateTime.Today + DateTimeViewModel.DefaultDeadlineTime);
        }

        protected override void OnHintMessageChanged()
        {
            DateTimeViewModel.HintMessage = HintMessage;
        }

        protected virtual DateTimeViewModel CreateDateTimeViewModel()
        {
            var configuration = Attribute.ParsedConfiguration();
            var dateTimeConfiguration = configuration.DateTimeAttributeConfiguration;
            var viewModel = new DateTimeViewModel(_viewModelContext, Value as DateTime?, this, Attribute.Title,
                dateTimeConfiguration.UseExtendedDateTimeEditor && dateTimeConfiguration.ShowDaysEditor != false,
                dateTimeConfiguration.UseExtendedDateTimeEditor && dateTimeConfiguration.ShowTimeEditor != false,
                () => IsReadOnly, DateTimePickerFormatStringConverter.Convert(configuration.Format), dateTimeConfiguration.AllowPastDates != false, null);
            _attributeValueChangedNotifier.AttributeValueChanged += viewModel.AttributeInCardChanged;
            return viewModel;
        }
    }
}
