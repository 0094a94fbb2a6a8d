/*
 * Shared base for schedule editors on a card, holding a date range and an embedded actual-for
 * list. Subclasses build the schedule in OnScheduleValueChanged, which the date setters and list
 * changes call. InitFromValue loads the list and writes the date fields directly, and subscribes
 * to list changes only after loading. GetDayWorkingHours turns day intervals into working hours.
 * SetNewScheduleAttrValue serializes a schedule into the attribute and refreshes the validation
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer;
using TimeOnly = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.TimeOnly;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.Schedule
{
    using Schedule = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Schedule;

    abstract class ScheduleViewModelBase : CardControlViewModel, IScheduleViewModel
    {
        protected DateTime? _fromDate;
        protected DateTime? _toDate;

        protected ScheduleViewModelBase(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type, object initValue, bool isReadOnly, InheritedAttributeInfo inheritedAttributeInfo,
            IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill,
            IAttributeValueChangedNotifier attributeValueChangedNotifier, IChildDialogOpenOwner childDialogOpenOwner, bool editMode) : base(attribute,
            initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill,
            attributeValueChangedNotifier, childDialogOpenOwner, editMode)
        {
            ActualForViewModel = new ActualForViewModel(childDialogOpenOwner, viewModelContext, isReadOnly);
        }

        public ActualForViewModel ActualForViewModel { get; }
        
        public DateTime? FromDate
        {
            // Returns only the date part, whatever time was stored.
            get => _fromDate?.Date;
            set
            {
                // Stored as given, time included; only the getter strips it.
                _fromDate = value;
                OnScheduleValueChanged();
            }
        }

        public DateTime? ToDate
        {
            // Returns the last tick of the stored day, 23:59:59.9999999, so the range includes the
            // whole end day.
            get => _toDate?.Date.AddDays(1).AddTicks(-1);
            set
            {
                _toDate = value;
                OnScheduleValueChanged();
            }
        }

        public abstract void OnScheduleValueChanged();

        protected void InitFromValue(Schedule initSchedule)
        {
            if (initSchedule.OrgUnits?.Any() == true)
            {
                ActualForViewModel.ItemsListViewModel.LoadOrgUnits(initSchedule.OrgUnits);
            }

            if (initSchedule.People?.Any() == true)
            {
                ActualForViewModel.ItemsListViewModel.LoadPersons(initSchedule.People);
            }

            ActualForViewModel.ItemsListViewModel.ExecutorsCollectionChanged += (s, a) => OnScheduleValueChanged();
            // Writes the fields rather than the properties, so loading does not call
            // OnScheduleValueChanged, and keeps only the date parts.
            _fromDate = initSchedule.FromDate?.Date;
            _toDate = initSchedule.ToDate?.Date;
        }

        protected List<WorkingHours> GetDayWorkingHours(ScheduleDay day)
        {
            var workingHours = new List<WorkingHours>();

            foreach (ScheduleDayInterval dayInterval in day.Intervals)
            {
                // Skips an interval with a missing end or with equal ends, since it spans no time.
                if (dayInterval.From != null && dayInterval.To != null && dayInterval.From != dayInterval.To)
                {
                    // Keeps hours and minutes only: 9:30 becomes Hour 9, Minute 30, and any
                    // seconds are dropped.
                    workingHours.Add(new WorkingHours
                    {
                        From = new TimeOnly {Hour = (byte) dayInterval.From.Value.Hours, Minute = (byte) dayInterval.From.Value.Minutes},
                        To = new TimeOnly {Hour = (byte) dayInterval.To.Value.Hours, Minute = (byte) dayInterval.To.Value.Minutes}
                    });
                }
            }

            return workingHours;
        }

        protected void SetNewScheduleAttrValue(Schedule value)
        {
            string newValue = ScheduleSerializer.Serialize(value, true);
            SetValue(newValue);
            InvalidateHasValidationError(value);
        }

        protected void InvalidateHasValidationError(Schedule value)
        {
            // Flags an error only when both lists are empty or null; OrgUnits null with People {3}
            // gives false.
            HasValidationError = (value.OrgUnits == null || value.OrgUnits.Count < 1) &&
                                 (value.People == null || value.People.Count < 1);
        }
    }
}
