/*
 * Holds one saved version of a task as a bindable item: the task object to restore, when and by
 * whom the version was made, its change text and a group key taken from the parent id. Created,
 * Reason, Creator and IsChecked raise property-change notifications when set, Id does not, and
 * Changes, IsActual, GroupId and Task are fixed at construction.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.TaskNode.TaskVersions
{
    public class NextTaskVersion : PropertyChangedBase
    {
        private DateTime _created;
        private string _creator;
        private string _reason;
        private bool _isChecked;
        private Guid _id;

        public NextTaskVersion(Guid id, INObject taskToRestore, DateTime created, Guid parentId, string creator, string changes, bool isActual = false)
        {
            _created = created;
            _id = id;
            // The actual version starts out checked; IsChecked can change later, while IsActual
            // keeps its constructed value.
            _isChecked = isActual;
            _creator = creator;

            Task = taskToRestore;
            GroupId = parentId;
            Changes = changes;
            IsActual = isActual;
        }
        public DateTime Created
        {
            get => _created;
            set
            {
                _created = value;
                NotifyOfPropertyChange(nameof(Created));
            }
        }

        public Guid Id { get => _id; set => _id = value; }

        public string Reason
        {
            get => _reason;
            set
            {
                _reason = value;
                NotifyOfPropertyChange(nameof(Reason));
            }
        }

        public string Creator
        {
            get => _creator;
            set
            {
                _creator = value;
                NotifyOfPropertyChange(nameof(Creator));
            }
        }

        public string Changes { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsActual { get; }

        public Guid GroupId { get; }

        /// <summary>
        /// The group name is the parent id's default Guid text, which is 32 hex digits separated by
        /// hyphens.
        /// </summary>
        public string GroupName => GroupId.ToString();

        public INObject Task { get; }
    }
}
