/*
 * Holds an optional deadline for a date and time editor and exposes it four ways: as a whole
 * value, as a date, as a time of day, and as a number of days from today. Each of these setters
 * computes a DateTime and assigns Deadline, which stores it, raises change notifications for all
 * four views, calls the invalidator and fires DeadlineChanged. Update stores a value without
 * invalidating or firing the event. A time of exactly 23:59:59 means "date only", so TimeSelected
 * stays false until a time is set explicitly.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView
{
    public class DateTimeViewModel : PropertyChangedBase
    {
        private readonly DelegateCommand _showTimeCommand;
        private string _displayName = string.Empty;
        private DateTime? _deadline;
        private readonly Func<bool> _isReadonlyFunc;
        private readonly TimeSpan _defaultTime = DeafultDeadlineTime;
        private bool _isTimeSet;

        // Constructor

        public DateTimeViewModel(DateTime? deadline, IDateTimeInvalidator invalidator, string caption, Func<bool> isReadonly, bool allowPastDates = true)
        {
            AllowPastDates = allowPastDates;
            // The invalidator is required because every assignment to Deadline calls it.
            if (invalidator == null)
                throw new ArgumentNullException("invalidator");

            Caption = caption;
            Invalidator = invalidator;
            _isReadonlyFunc = isReadonly;
            _showTimeCommand = new DelegateCommand(ShowTime);

            // DateTime.MaxValue is treated the same as having no deadline.
            if (deadline == null || deadline == DateTime.MaxValue)
                deadline = null;

            // For example, a deadline at 18:00 differs from 23:59:59, so a time counts as set; a
            // deadline at 23:59:59, or no deadline, leaves it unset.
            _isTimeSet = deadline.HasValue && deadline.Value - deadline.Value.Date != _defaultTime;
            if (deadline == null)
                return;

            _deadline = deadline;
            // The display name is captured only here; later deadline changes do not refresh it.
            _displayName = Deadline.ToString();
        }

        // Properties

        public string Caption { get; }

        public bool AllowPastDates { get; }

        /// <summary>
        /// 23:59:59, the last second of a day, marks a deadline that has a date but no chosen time.
        /// </summary>
        public static TimeSpan DeafultDeadlineTime => new TimeSpan(0, 23, 59, 59);

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public bool TimeSelected => _isTimeSet;

        public ICommand ShowTimeCommand => _showTimeCommand;

        public TimeSpan? DeadlineTime
        {
            get { return Deadline?.TimeOfDay; }
            set
            {
                _isTimeSet = true;
                // With no deadline, the time is applied to tomorrow's date; for example, 18:00
                // becomes 18:00 tomorrow. A null time leaves the date at midnight.
                var date = (Deadline ?? DateTime.Today.AddDays(1)).Date;
                var deadline = value.HasValue ? date.Add(value.Value) : date;
                Deadline = deadline;
                NotifyOfPropertyChange(() => DeadlineTime);
                NotifyOfPropertyChange(() => TimeSelected);
            }
        }

        public DateTime? DeadlineDate
        {
            get
            {
                if (Deadline == null)
                    return null;
                // A date on DateTime.MaxValue's day is reported as no date.
                if (Deadline.Value.Date == DateTime.MaxValue.Date)
                    return null;
                return Deadline.Value.Date;
            }
            set
            {
                // Keeps the current time of day, or 23:59:59 if there is none. A null date
                // produces a null Deadline through lifted addition.
                var dateTime = value?.Date + (DeadlineTime ?? _defaultTime);
                Deadline = dateTime;
            }
        }

        public int? DeadlineDays
        {
            get
            {
                if (Deadline == null)
                    return null;

                if (Deadline.Value.Date == DateTime.MaxValue.Date)
                    return null;

                // Days is the whole-day part of the span, truncated toward zero. For example,
                // tomorrow at 23:59:59 minus today's midnight is 1 day 23:59:59, giving 1. A
                // negative count returns null.
                var span = Deadline.Value - DateTime.Today;
                if (span.Days < 0)
                    return null;

                return span.Days;
            }
            set
            {
                if (value == null)
                {
                    Deadline = null;
                    return;
                }

                // When a day count already exists, the deadline shifts by the difference: going
                // from 3 to 5 adds 2 days and keeps the time. Otherwise the value is counted from
                // today.
                int days = (value - DeadlineDays) ?? value.Value;
                // Without a usable day count, the start is today plus the existing time of day, or
                // 23:59:59 if there is none.
                var dateTime = DeadlineDays == null ? DateTime.Today + (Deadline?.TimeOfDay ?? DeafultDeadlineTime) : Deadline.Value;
                Deadline = dateTime.AddDays(days);
            }
        }

        public DateTime? Deadline
        {
            get { return _deadline; }
            set
            {
                SetDeadline(value);
                // Listeners are told in this order: the invalidator first, then DeadlineChanged
                // subscribers.
                Invalidator.Invalidate();
                OnDeadlineChanged();
            }
        }

        public IDateTimeInvalidator Invalidator { get; }

        public bool IsReadonly => _isReadonlyFunc.Invoke();

        // Methods

        public void Update(DateTime? newDeadline)
        {
            // Refreshes bindings only; neither the invalidator nor DeadlineChanged is triggered.
            SetDeadline(newDeadline);
        }

        public EventHandler DeadlineChanged { get; set; }

        private void SetDeadline(DateTime? dateTime)
        {
            _deadline = dateTime;
            NotifyOfPropertyChange(() => Deadline);
            NotifyOfPropertyChange(() => DeadlineDate);
            NotifyOfPropertyChange(() => DeadlineTime);
            NotifyOfPropertyChange(() => DeadlineDays);
        }

        private void OnDeadlineChanged()
        {
            DeadlineChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ShowTime()
        {
            // Goes through the DeadlineTime setter, so it also marks the time as set and uses
            // tomorrow's date when no deadline exists.
            DeadlineTime = new TimeSpan(18, 0, 0);
        }
    }
}
