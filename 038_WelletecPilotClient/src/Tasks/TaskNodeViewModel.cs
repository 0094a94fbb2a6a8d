using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// A task of the older task generation as a row of a task list: the values the list shows,
    /// sorts and groups by, read from the task when the node is made.
    /// </summary>
    internal class TaskNodeViewModel : PropertyChangedBase, ITaskNodeViewModel, ISynchronizationStateModel, ClientCore.IStorageItemModel
    {
        private const string TaskKindAttribute = "TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC";

        private readonly ITask _task;
        private readonly ITaskDetailsManager _taskDetailsManager;
        private bool _isSelected;

        public TaskNodeViewModel(IObject storageItem, IProjectionsRepository repository, IConnectionListener connectionListener,
            ITaskDetailsManager taskDetailsManager, IContextThreadDispatcher dispatcher)
        {
            if (storageItem == null) throw new ArgumentNullException("storageItem");

            StorageItem = storageItem;
            _task = storageItem.ToTask();
            _taskDetailsManager = taskDetailsManager;

            // Only a task with versions (children of its own type) gets a versions list.
            if (storageItem.Source.TaskVersionsCount() > 0)
                TaskVersionsViewModel = new TaskVersionsViewModel(this, _task, repository, connectionListener, dispatcher);
        }

        public IObject StorageItem { get; }

        // The task itself is where navigation to it goes (the linked tasks tab opens it there).
        public Guid NavigationId => StorageItem.Id;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
                _taskDetailsManager?.UpdateTaskToolbar();
            }
        }

        public string Title => _task.Title;

        public TaskKind Kind => StorageItem.Source.Attributes.TryGetValue(TaskKindAttribute, out var kind) ? (TaskKind)kind.IntValue : TaskKind.Task;

        public State State => _task.State;

        public SynchronizationState SynchronizationState => _task.SynchronizationState;

        public List<INOrganisationUnit> Auditors => _task.Auditors.ToList();

        public string Initiator => _task.Initiator?.DisplayName;

        public string Executor => _task.Executor?.DisplayName;

        public IEnumerable<string> Tags => _task.Tags;

        public string TagsString => string.Join(", ", _task.Tags ?? Enumerable.Empty<string>());

        public DateTime DateOfAssignment => _task.DateOfAssignment;

        public DateTime Deadline => _task.DeadlineDate;

        public DateTime? DateOfStart => _task.DateOfStart;

        public TaskVersionsViewModel TaskVersionsViewModel { get; }
    }
}
