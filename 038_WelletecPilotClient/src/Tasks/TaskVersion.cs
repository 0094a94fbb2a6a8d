/*
 * Holds one row of a task's versions list: the task, its group id, a text describing the changes,
 * and whether it is the current version. Created and Creator are copied from the task when the row
 * is built and can be changed later. IsChecked starts equal to IsActual. Each settable property
 * raises a change notification on every assignment, even when the value is unchanged.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// One version of a task of the older task generation in the versions list; the current
    /// task is the actual one and starts checked.
    /// </summary>
    public class TaskVersion : PropertyChangedBase
    {
        private DateTime _created;
        private string _creator;
        private bool _isChecked;

        public TaskVersion(ITask task, string groupId, string changes, bool isActual = false)
        {
            Task = task;
            GroupId = groupId;
            Changes = changes;
            IsActual = isActual;
            // The current version starts checked and all others start unchecked; after that the
            // check is independent of IsActual.
            _isChecked = isActual;
            _created = task.Created;
            // Null when the task has no creator.
            _creator = task.Creator?.DisplayName;
        }

        public ITask Task { get; }

        public string GroupId { get; }

        public string Changes { get; }

        public bool IsActual { get; }

        public DateTime Created
        {
            get { return _created; }
            set
            {
                _created = value;
                NotifyOfPropertyChange(nameof(Created));
            }
        }

        public string Creator
        {
            get { return _creator; }
            set
            {
                _creator = value;
                NotifyOfPropertyChange(nameof(Creator));
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }
    }
}
