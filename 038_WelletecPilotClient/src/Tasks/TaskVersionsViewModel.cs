/*
 * Builds the list of versions of a task for display. The constructor starts a low-priority load of
 * the task's children. When they arrive, those that are tasks are merged with entries already
 * listed and sorted, with the task itself placed first. They are then turned into TaskVersion
 * entries, each described by its changes against the next one in the list. Creation dates and
 * creators are then rotated one place up, and the preselected version, if given, is checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks
{
    internal class TaskVersionsViewModel
    {
        private readonly TaskNodeViewModel _taskNodeViewModel;
        private readonly ITask _task;
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ITask _preSelectedTaskVersion;
        private readonly ObservableCollection<TaskVersion> _versions;

        public TaskVersionsViewModel(TaskNodeViewModel taskNodeViewModel, 
            ITask task,
            IProjectionsRepository repository, 
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher,
            ITask preSelectedTaskVersion = null)
        {
            if (taskNodeViewModel == null) throw new ArgumentNullException("taskNodeViewModel");
            if (repository == null) throw new ArgumentNullException("repository");
            if (connectionListener == null) throw new ArgumentNullException("connectionListener");
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");

            _taskNodeViewModel = taskNodeViewModel;
            _task = task;
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _preSelectedTaskVersion = preSelectedTaskVersion;

            _versions = new ObservableCollection<TaskVersion>();
            LoadVersions();
        }

        public ObservableCollection<TaskVersion> Versions
        {
            get { return _versions; }
        }

        public TaskVersion SelectedVersion
        {
            get
            {
                if (Versions == null) return null;
                // The first checked entry, or null when none is checked.
                return Versions.FirstOrDefault(x => x.IsChecked);
            }
        }

        public TaskNodeViewModel TaskNodeViewModel
        {
            get { return _taskNodeViewModel; }
        }

        private void LoadVersions()
        {
            var simultaneousLoader = new SimultaneousLoader(new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Low));
            simultaneousLoader.Load(_task.Children, ChildrenLoadedHandler, null);
        }

        private void ChildrenLoadedHandler(IEnumerable<IObject> children)
        {
            // Entries already shown are kept without the task itself, which SortVersions puts back
            // at the head; children are added only if no entry has their Id, so a repeated call
            // does not duplicate them.
            var fullVersionsList = _versions.Select(x => x.Task).Where(x => x.Id != _task.Id).ToList();
            var newVersions = children.Where(x => _versions.All(v => v.Task.Id != x.Id) && x.IsTask()).Select(child => child.ToTask());
             
            fullVersionsList.AddRange(newVersions);
            var sortedVersions = SortVersions(fullVersionsList);

            UpdateTaskVersionsList(sortedVersions);
            ResortCreatedDateVersions();
            RestoreSelectedVersion(_preSelectedTaskVersion);
        }

        private void RestoreSelectedVersion(ITask selectedVersion)
        {
            if (selectedVersion == null) return;
            foreach (var version in _versions)
            {
                // Entries whose task Id matches are checked and every other one is cleared; with
                // no match none stays checked.
                version.IsChecked = selectedVersion.Id == version.Task.Id;
            }
        }
        private List<ITask> SortVersions(List<ITask> versions)
        {
            // The comparer gets the task's children; the task itself is inserted at index 0 only
            // after sorting, so it never takes part in the comparison.
            versions.Sort(new TaskVersionsComparer(_task.Children));
            versions.Insert(0, _task);
            return versions;
        }

        private void UpdateTaskVersionsList(List<ITask> newVersionsList)
        {
            _versions.Clear();
            var count = newVersionsList.Count();
            // The last list item gets no entry of its own and serves only as the previous version
            // of the one before it. For [T, A, B]: T is described by its changes from A, A gets an
            // empty description, and B is left out; a list holding only T yields no entries.
            for (var i = 0; i < count - 1; i++)
            {
                var changeDescription = GenerateChangeDescription(newVersionsList, i);
                if (i == count - 2)
                    changeDescription = "";
                // Only the first entry gets true as the last argument.
                var taskVersion = new TaskVersion(newVersionsList[i], _task.Id.ToString(), changeDescription, i == 0);
                _versions.Add(taskVersion);
            }
        }
 
        private string GenerateChangeDescription(List<ITask> newVersionsList, int index)
        {
            var currentVersion = newVersionsList[index];
            // Needs index + 1 to be in range, which the loop bound in UpdateTaskVersionsList
            // keeps.
            var prevVersion = newVersionsList[index + 1];
            return TaskChangesToRepresentationStringConverter.GetVersionChanges(currentVersion, prevVersion);
        }

        // Начальной задачи нет в коллекции версий. 
        // После сортировки и добавления начальной задачи в коллекцию, дата создания будет у всех старше, чем у начальной.
        // Меняем местами даты создания между верхом коллекции и низом.
        private void ResortCreatedDateVersions()
        {
            // With no entries there is nothing to move.
            if (_versions.Count == 0) return;
            var topDate = _versions.First().Created;
            var topCreator = _versions.First().Creator;
            for (int i = 0; i < _versions.Count - 1; i++)
            {
                // Rotates one place up: Created [d0, d1, d2] becomes [d1, d2, d0], and creators
                // move the same way.
                _versions[i].Created = _versions[i + 1].Created;
                _versions[i].Creator = _versions[i + 1].Creator;
            }
            _versions.Last().Created = topDate;
            _versions.Last().Creator = topCreator;
        }
    }
}
