/*
 * Holds the deadline state for one selected executor position: an optional deadline date-time, a
 * flag telling whether a time of day was picked, and an optional relative-deadline flag. Deadline,
 * DeadlineTime and DeadlineDays are three views of the one _deadline field. Each of their setters
 * rewrites that field and then calls Invalidate on the positions manager. ShowTimeCommand fills in
 * a deadline and a time when the user asks to set one.
 */
using Welletec.Pilot.Client.Controls.DateTimeView;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Windows.Input;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors
{
    public class TaskExecutorViewModel : SelectedPositionViewModelBase
    {
        protected DateTime? _deadline;
        protected bool? _isRelativeDeadline;
        private readonly DelegateCommand _showTimeCommand;
        private bool _timeSelected;

        public TaskExecutorViewModel(int positionId, string positionDisplayName, DateTime? deadline, bool? isRelativeDeadline, ISelectedPositionsManager selectedPositionManager)
            : base(positionId, positionDisplayName, selectedPositionManager)
        {
            // A missing deadline is filled in only for a new selection; for an existing selection
            // it stays null.
            if (selectedPositionManager.IsNew || deadline.HasValue)
            {
                if (!deadline.HasValue)
                    deadline = (DateTime.Today.Add(DateTimeViewModel.DefaultDeadlineTime.Add(TimeSpan.FromDays(1))));

                // True when the time of day differs from DefaultDeadlineTime, so the default
                // deadline built above gives false.
                _timeSelected = deadline.Value - deadline.Value.Date != DateTimeViewModel.DefaultDeadlineTime;
                _deadline = deadline;
            }

            _isRelativeDeadline = isRelativeDeadline;

            _showTimeCommand = new DelegateCommand(ShowTime);
        }

        public bool TimeSelected
        {
            get { return _timeSelected; }
            set
            {
                _timeSelected = value;
                NotifyOfPropertyChange("TimeSelected");
            }
        }

        public ICommand ShowTimeCommand
        {
            get { return _showTimeCommand; }
        }

        public TimeSpan? DeadlineTime
        {
            get
            {
                return _deadline?.TimeOfDay;
            }
            set
            {
                // Only changes a deadline that exists, and only to a different non-null time; the
                // date part is kept. Invalidate still runs when nothing changed.
                if (value != DeadlineTime && _deadline != null && value.HasValue)
                {
                    _deadline = _deadline.Value.Date.Add(value.Value);
                    NotifyOfPropertyChange("DeadlineTime");
                }
                if (SelectedPositionsManager != null)
                    SelectedPositionsManager.Invalidate();
            }
        }

        public DateTime? Deadline
        {
            get
            {
                return _deadline;
            }
            set
            {
                // Clearing the deadline also clears TimeSelected.
                if (!value.HasValue)
                {
                    _deadline = null;
                    TimeSelected = false;
                }
                else
                {
                    // A new date keeps the current time of day, or takes DefaultDeadlineTime when
                    // there was no deadline.
                    if (DeadlineTime == null)
                        _deadline = value.Value.Date + DateTimeViewModel.DefaultDeadlineTime;
                    else
                        _deadline = value.Value.Date + DeadlineTime.GetValueOrDefault();
                }

                if (SelectedPositionsManager != null)
                    SelectedPositionsManager.Invalidate();

                // All three are raised because each is derived from the same _deadline field.
                NotifyOfPropertyChange("DeadlineDays");
                NotifyOfPropertyChange("Deadline");
                NotifyOfPropertyChange("DeadlineTime");
            }
        }

        public int? DeadlineDays
        {
            get
            {
                if (!Deadline.HasValue)
                    return null;

                // Counts whole days from today's midnight to the deadline; a deadline of today at
                // 18:00 gives 0.
                TimeSpan difference = Deadline.Value - DateTime.Today;
                if (difference.Days < 0)
                    return null;

                return difference.Days;
            }
            set
            {
                if (!value.HasValue)
                {
                    Deadline = null;
                }
                else
                {
                    // Moves the deadline by the difference from the current count. With
                    // DeadlineDays 3 and value 5, this adds 2 days to the current deadline. With
                    // DeadlineDays null, 5 - null is null, so the full 5 is used.
                    var deadlineDays = (value.Value - DeadlineDays) ?? value.Value;
                    // With no deadline or a past one, counting starts from today, keeping the current
                    // time of day or DefaultDeadlineTime when there is no deadline.
                    var deadline = DeadlineDays.HasValue ? Deadline.Value : (DateTime.Today + (DeadlineTime ?? DateTimeViewModel.DefaultDeadlineTime));
                    _deadline = deadline.AddDays(deadlineDays);
                }

                if (SelectedPositionsManager != null)
                    SelectedPositionsManager.Invalidate();

                NotifyOfPropertyChange("Deadline");
            }
        }

        private void ShowTime()
        {
            if (!Deadline.HasValue)
                Deadline = DateTime.Today;
            // Set after the date, so when there was no deadline the 18:00 time lands on today.
            DeadlineTime = new TimeSpan(18, 0, 0);
            TimeSelected = true;
        }

        public bool? IsRelativeDeadline
        {
            get
            {
                return _isRelativeDeadline;
            }
            set
            {
                _isRelativeDeadline = value;
                if (SelectedPositionsManager != null)
                    SelectedPositionsManager.Invalidate();

                NotifyOfPropertyChange("IsRelativeDeadline");
            }
        }
    }
}
