using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.DateTimeView
{
    /// <summary>
    /// Edits one deadline by date and time of day or by days from today (calendar days, or
    /// working days of the org units named in the card's calendar source attribute). Null means
    /// no deadline. Each edit is stored, then the host is told.
    /// </summary>
    public class DateTimeViewModel : PropertyChangedBase
    {
        private readonly IObjectCardViewModelContext _context;
        private readonly IDateTimeViewModelHost _host;
        private readonly Func<bool> _isReadonly;
        private readonly IWorkingCalendarParams _calendarParams;
        private int[] _calendarSourceIds;
        private DateTime? _deadline;
        private bool _enableDaysOnly;
        private string _hintMessage;

        public DateTimeViewModel(IObjectCardViewModelContext context, DateTime? deadline, IDateTimeViewModelHost viewModelHost,
            string caption, bool showDaysEditor, bool showTimeEditor, Func<bool> isReadonly, string formatString,
            bool allowPastDates, IWorkingCalendarParams calendarParams)
        {
            _context = context;
            _host = viewModelHost ?? throw new ArgumentNullException(nameof(viewModelHost));
            _isReadonly = isReadonly;
            _calendarParams = calendarParams;
            _calendarSourceIds = calendarParams?.CalendarSourceAttrNameInitValue;
            Caption = caption;
            ShowDaysEditor = showDaysEditor;
            ShowTimeEditor = showTimeEditor;
            FormatString = formatString;
            AllowPastDates = allowPastDates;
            // DateTime.MaxValue is the stored form of "no deadline".
            _deadline = deadline == DateTime.MaxValue ? null : deadline;
        }

        /// <summary>
        /// 23:59:59 marks a date-only deadline.
        /// </summary>
        public static TimeSpan DefaultDeadlineTime => new TimeSpan(0, 23, 59, 59);

        public string Caption { get; }

        public bool ShowDaysEditor { get; }

        public bool ShowTimeEditor { get; }

        public string FormatString { get; }

        public bool AllowPastDates { get; }

        public bool IsReadonly => _isReadonly?.Invoke() == true;

        /// <summary>
        /// True when the days are counted in working days of a calendar source.
        /// </summary>
        public bool HasCalendarSource => _calendarParams?.WorkingDaysCalculator != null
                                         && !string.IsNullOrEmpty(_calendarParams.CalendarSourceAttrName);

        /// <summary>
        /// Only the days editor is offered (e.g. a relative deadline).
        /// </summary>
        public bool EnableDaysOnly
        {
            get => _enableDaysOnly;
            set
            {
                _enableDaysOnly = value;
                NotifyOfPropertyChange(nameof(EnableDaysOnly));
            }
        }

        public string HintMessage
        {
            get => _hintMessage;
            set
            {
                _hintMessage = value;
                NotifyOfPropertyChange(nameof(HintMessage));
            }
        }

        public DateTime? Deadline
        {
            get => _deadline;
            set
            {
                SetDeadlineCore(value);
                _host.Invalidate();
            }
        }

        /// <summary>
        /// The deadline's date; setting it keeps the time of day (23:59:59 when none).
        /// </summary>
        public DateTime? DeadlineDate
        {
            get => _deadline?.Date;
            set => Deadline = value?.Date + (_deadline?.TimeOfDay ?? DefaultDeadlineTime);
        }

        /// <summary>
        /// Calendar days from today to the deadline; null for no deadline or a past one.
        /// </summary>
        public int? DeadlineDays
        {
            get
            {
                if (_deadline == null)
                    return null;

                var days = (_deadline.Value.Date - DateTime.Today).Days;
                return days < 0 ? null : days;
            }
            set
            {
                if (value == null)
                {
                    Deadline = null;
                    return;
                }

                SetDeadLine(DateTime.Today.AddDays(value.Value) + (_deadline?.TimeOfDay ?? DefaultDeadlineTime));
            }
        }

        /// <summary>
        /// Takes a value from outside (the card's value) without telling the host.
        /// </summary>
        public void Update(DateTime? newDeadline)
        {
            SetDeadlineCore(newDeadline == DateTime.MaxValue ? null : newDeadline);
        }

        public void SetDeadLine(DateTime deadline)
        {
            Deadline = deadline;
        }

        /// <summary>
        /// The deadline the given number of working days after today, at 23:59:59: working days
        /// of the calendar source's org units, or every day when there is no calendar source.
        /// </summary>
        public void SetDeadlineInWorkingDays(long workingDays)
        {
            if (!HasCalendarSource)
            {
                SetDeadLine(DateTime.Today.AddDays(workingDays) + DefaultDeadlineTime);
                return;
            }

            var orgUnitId = _calendarSourceIds?.FirstOrDefault();
            var repository = _context.Context.GetRepository();
            var orgUnit = orgUnitId.HasValue && orgUnitId.Value != 0 ? repository.GetOrganisationUnit(orgUnitId.Value) : null;
            if (orgUnit == null)
            {
                SetDeadLine(DateTime.Today.AddDays(workingDays) + DefaultDeadlineTime);
                return;
            }

            var calculator = new PersonalWorkingDaysCalculator(repository.AsDatabaseBackend(), orgUnit, false);
            SetDeadlineInWorkingDaysAsync(calculator, workingDays);
        }

        /// <summary>
        /// A change of the card's calendar source attribute changes the org units the working days
        /// are counted for.
        /// </summary>
        public void AttributeInCardChanged(object sender, ValueChangedEventArgs e)
        {
            if (_calendarParams == null || e?.Attribute?.Name != _calendarParams.CalendarSourceAttrName)
                return;

            _calendarSourceIds = e.NewValue as int[];
        }

        /// <summary>
        /// The deadline is set back on the caller's (UI) thread once the day is found.
        /// </summary>
        private async void SetDeadlineInWorkingDaysAsync(IPersonalWorkingDaysCalculator calculator, long workingDays)
        {
            var date = await FindWorkingDayAsync(calculator, workingDays);
            SetDeadLine(date + DefaultDeadlineTime);
        }

        private async Task<DateTime> FindWorkingDayAsync(IPersonalWorkingDaysCalculator calculator, long workingDays)
        {
            var date = DateTime.Today;
            var counted = 0L;
            // A calendar without working days ends the search ten years on.
            while (counted < workingDays && date < DateTime.Today.AddYears(10))
            {
                date = date.AddDays(1);
                var day = await _calendarParams.WorkingDaysCalculator.CalculateCalendarDayAsync(calculator, date);
                if (day?.WorkingHours?.Count > 0)
                    counted++;
            }

            return date;
        }

        private void SetDeadlineCore(DateTime? deadline)
        {
            _deadline = deadline;
            NotifyOfPropertyChange(nameof(Deadline));
            NotifyOfPropertyChange(nameof(DeadlineDate));
            NotifyOfPropertyChange(nameof(DeadlineDays));
        }
    }
}
