/*
 * View models for editing a working-days calendar attribute: a weekly schedule with one entry per
 * weekday, and an exception covering a date range with a single day's hours. Each constructor
 * parses the attribute's JSON string into a calendar object, then wraps its working hours in
 * ScheduleDay and ScheduleDayInterval objects. Those children keep a reference to the owning
 * schedule and call OnScheduleValueChanged on every edit, addition or removal. That call rebuilds
 * a whole new calendar object from the current view state and passes it to
 * SetNewScheduleAttrValue. ScheduleHoursTemplateSelector picks the week or day layout by the view
 * model's concrete type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.Schedule
{
    /// <summary>
    /// Edits a calendar exception: a date range, org units and people, plus a single list of
    /// working hours.
    /// </summary>
    internal class CalendarExceptionViewModel : ScheduleViewModelBase
    {
        public CalendarExceptionViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue,
                bool isReadOnly, InheritedAttributeInfo inheritedAttributeInfo, IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill,
                IAttributeValueChangedNotifier attributeValueChangedNotifier, IChildDialogOpenOwner childDialogOpenOwner, bool editMode) 
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill, attributeValueChangedNotifier, childDialogOpenOwner, editMode)
        {
            // A null, empty or non-string initial value yields a blank exception, and no
            // deserialization is attempted.
            var json = initValue as string;
            var exception = string.IsNullOrEmpty(json)
                ? new WorkCalendarException()
                : ScheduleSerializer.Deserialize<WorkCalendarException>(json, true);

            InitFromValue(exception);

            // A missing hours list becomes an empty day, so the editor always has a ScheduleDay to
            // bind to.
            var dayIntervals = exception.WorkingHours ?? new List<WorkingHours>();
            Day = new ScheduleDay(this, Properties.Resources.WorkingHoursTitle, dayIntervals);

            InvalidateHasValidationError(exception);
        }

        public ScheduleDay Day { get; }

        public override void OnScheduleValueChanged()
        {
            // Builds a fresh object from the current view state instead of patching the
            // deserialized one; the org unit and person id lists are copied with ToList and stay
            // null when their source is null.
            WorkCalendarException schedule = new WorkCalendarException();
            {
                schedule.OrgUnits = ActualForViewModel.ItemsListViewModel.OrgUnitsIds?.ToList();
                schedule.People = ActualForViewModel.ItemsListViewModel.PersonIds?.ToList();
                schedule.FromDate = FromDate;
                schedule.ToDate = ToDate;

                // A day with no intervals leaves WorkingHours unset instead of storing an empty
                // list.
                var intervals = GetDayWorkingHours(Day);
                if (@intervals.Count > 0)
                    schedule.WorkingHours = intervals;
            }

            SetNewScheduleAttrValue(schedule);
        }

    }

    internal class CalendarScheduleViewModel : ScheduleViewModelBase
    {
        public CalendarScheduleViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, [CanBeNull] object initValue,
                bool isReadOnly, InheritedAttributeInfo inheritedAttributeInfo, IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill,
                IAttributeValueChangedNotifier attributeValueChangedNotifier, IChildDialogOpenOwner childDialogOpenOwner, bool editMode) 
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill, attributeValueChangedNotifier, childDialogOpenOwner, editMode)
        {
            // Same fallback as the exception editor: no JSON text means an empty calendar.
            var json = initValue as string;
            var calendar = string.IsNullOrEmpty(json)
                ? new WorkCalendar()
                : ScheduleSerializer.Deserialize<WorkCalendar>(json, true);

            InitFromValue(calendar);

            Days = new ObservableCollection<ScheduleDay>();

            // Names come in Monday-first order, and position i in this list is also used as the
            // index into Weekdays, so the two orders must agree. A missing Weekdays gives every
            // day an empty interval list.
            var daysNames = GetWeekDayNames().ToArray();
            for (int i = 0; i < daysNames.Length; ++i)
            {
                var dayIntervals = calendar.Weekdays?[i] ?? new List<WorkingHours>();
                Days.Add(new ScheduleDay(this, daysNames[i], dayIntervals));
            }

            InvalidateHasValidationError(calendar);
        }

        public ObservableCollection<ScheduleDay> Days { get; }

        public override void OnScheduleValueChanged()
        {
            var schedule = new WorkCalendar();
            {
                schedule.OrgUnits = ActualForViewModel.ItemsListViewModel.OrgUnitsIds?.ToList();
                schedule.People = ActualForViewModel.ItemsListViewModel.PersonIds?.ToList();
                schedule.FromDate = FromDate;
                schedule.ToDate = ToDate;

                // Starts from an empty Weekdays and fills only days that have intervals, so a day
                // cleared in the editor is absent from the saved value rather than stored as
                // empty.
                schedule.Weekdays = new Weekdays();

                for (int i = 0; i < Days.Count; ++i)
                {
                    var intervals = GetDayWorkingHours(Days[i]);
                    if (intervals.Count > 0)
                        schedule.Weekdays[i] = intervals;
                }
            }

            SetNewScheduleAttrValue(schedule);
        }

        /// <summary>
        /// Takes the current culture's day names, which .NET orders starting with Sunday, and moves
        /// Sunday to the end; for an English culture the result runs Monday through Sunday.
        /// </summary>
        private IEnumerable<string> GetWeekDayNames()
        {
            var daysNames = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames.ToList();

            var sunday = daysNames[0];
            daysNames.Remove(sunday);
            daysNames.Add(sunday);

            return daysNames;
        }

    }

    /// <summary>
    /// One day row of a schedule, holding its display name and an editable list of intervals; every
    /// change is reported to the owning schedule.
    /// </summary>
    internal class ScheduleDay : PropertyChangedBase
    {
        private readonly IScheduleViewModel _schedule;

        public ScheduleDay(IScheduleViewModel schedule, string name, IEnumerable<WorkingHours> initIntervals)
        {
            _schedule = schedule;

            IsReadonly = _schedule.IsReadOnly;
            // Upper-cases only the first letter, so "monday" becomes "Monday"; null and
            // one-character names pass through unchanged.
            Name = name?.Length > 1 ? char.ToUpper(name[0]) + name.Substring(1) : name;
            Intervals = new ObservableCollection<ScheduleDayInterval>();

            // The command parameter is the index of the interval to remove. A null index does
            // nothing; otherwise the whole schedule value is rebuilt after the removal.
            RemoveIntervalCommand = new DelegateCommand<int?>(x =>
            {
                if (x != null)
                {
                    Intervals.RemoveAt(x.Value);
                    _schedule.OnScheduleValueChanged();
                }
            }) {Hint = Properties.Resources.CommandDelete};

            // The command parameter is ignored. With an empty list both bounds of the new interval
            // are null; otherwise it both starts and ends at the previous interval's end time.
            AddIntervalCommand = new DelegateCommand<int?>(x =>
            {
                // Ставим начальное время следующего интервала сразу после конечного предыдущего
                Intervals.Add(new ScheduleDayInterval(_schedule, Intervals.LastOrDefault()?.To, Intervals.LastOrDefault()?.To));
                _schedule.OnScheduleValueChanged();
            });

            // Only the hours and minutes of each stored bound are kept, so seconds are dropped on
            // load, e.g. 09:30:45 becomes 09:30.
            foreach (var interval in initIntervals)
            {
                Intervals.Add(new ScheduleDayInterval(_schedule,
                    new System.TimeSpan(interval.From.Hour, interval.From.Minute, 0),
                    new System.TimeSpan(interval.To.Hour, interval.To.Minute, 0)));
            }
        }

        public string Name { get; }
        public bool IsReadonly { get; }
        public ObservableCollection<ScheduleDayInterval> Intervals { get; }
        public System.Windows.Input.ICommand RemoveIntervalCommand { get; }
        public System.Windows.Input.ICommand AddIntervalCommand { get; }

    }

    /// <summary>
    /// Bounds are nullable; an interval added to an empty day starts with both of them null.
    /// </summary>
    internal class ScheduleDayInterval : PropertyChangedBase
    {
        private readonly IScheduleViewModel _schedule;
        private System.TimeSpan? _from;
        private System.TimeSpan? _to;

        public ScheduleDayInterval(IScheduleViewModel schedule, System.TimeSpan? from = null, System.TimeSpan? to = null)
        {
            _schedule = schedule;

            IsReadonly = schedule.IsReadOnly;

            _from = from;
            _to = to;
        }

        public bool IsReadonly { get; }

        public System.TimeSpan? From
        {
            get { return _from; }
            // Every assignment, including one that leaves the value unchanged, triggers a full
            // rebuild of the schedule's attribute value.
            set
            {
                _from = value;
                _schedule.OnScheduleValueChanged();
            }
        }

        public System.TimeSpan? To
        {
            get { return _to; }
            set
            {
                _to = value;
                _schedule.OnScheduleValueChanged();
            }
        }

    }

    /// <summary>
    /// Chooses the weekly layout for a CalendarScheduleViewModel and the single-day layout for a
    /// CalendarExceptionViewModel; any other item falls back to the base selector.
    /// </summary>
    internal class ScheduleHoursTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public System.Windows.DataTemplate ScheduleWeekTemplate { get; set; }
        public System.Windows.DataTemplate ScheduleDayTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item is CalendarScheduleViewModel) return ScheduleWeekTemplate;
            if (item is CalendarExceptionViewModel) return ScheduleDayTemplate;
            return base.SelectTemplate(item, container);
        }
    }

}
