/*
 * Backs a dialog for picking tasks. It hosts a task viewer, tracks the nodes selected there and
 * enables its OK command only when the selection fits. Each selection change from the viewer
 * replaces the cached list and makes the command query CanAccept again. Accept closes the view
 * with a true result. Callers can change the OK caption and switch between single and multiple
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Welletec.Pilot.Client.Tasks
{
    class TasksExplorerViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly DelegateCommand _okCommand;
        /// <summary>
        /// Check supplied by the caller over the StorageItems of the selected nodes; it has the
        /// final say in CanAccept.
        /// </summary>
        private readonly Func<IEnumerable<IObject>, bool> _canOkFunc;
        private List<ITaskNodeViewModel> _selectedTasks = new List<ITaskNodeViewModel>();
        private bool _allowMultiselect;

        public TasksExplorerViewModel(IViewModelFactory viewModelFactory, ContextWrapper context, ITabsService tabsService, IMultiSelectManager multiSelectManager, Func<IEnumerable<IObject>, bool> canOkFunc)
        {
            _canOkFunc = canOkFunc;
            // The viewer is built through the factory, with the context's repository and the given
            // tabs and multi-select services overriding its dependencies, and its bool dependency
            // set to false.
            TaskViewerViewModel = viewModelFactory.Create<TaskViewerViewModel>(
                                    new DependencyOverride<IProjectionsRepository>(context.GetRepository()),
                                    new DependencyOverride<ITabsService>(tabsService),
                                    new DependencyOverride<IMultiSelectManager>(multiSelectManager),
                                    new DependencyOverride<bool>(false));
            TaskViewerViewModel.SelectedNodesChanged += TaskViewerViewModel_SelectedNodesChanged;
            _okCommand = new DelegateCommand(Accept, CanAccept) { Caption = LocalizationResources.SelectString };
            Title = LocalizationResources.SelectingTasks;
        }

        public string Title { get; set; }

        public TaskViewerViewModel TaskViewerViewModel { get; private set; }

        public IEnumerable<ITaskNodeViewModel> SelectedTasks
        {
            get { return _selectedTasks; }
        } 

        public System.Windows.Input.ICommand OkCommand { get { return _okCommand; } }

        public void SetOkCommandCaption(string okCommandCaption)
        {
            _okCommand.Caption = okCommandCaption;
        }

        private void TaskViewerViewModel_SelectedNodesChanged(object sender, SelectedTaskNodesChangedEventArgs e)
        {
            // Copied into a list, so later counts and enumeration use a snapshot rather than the
            // event's sequence.
            _selectedTasks = e.SelectedNodes.ToList();
            _okCommand.RaiseCanExecuteChanged();
        }

        private void Accept()
        {
            CloseView(true);
        }

        public bool AllowMultiselect
        {
            get { return _allowMultiselect; }
            set
            {
                _allowMultiselect = value;
                NotifyOfPropertyChange(() => AllowMultiselect);
            }
        }

        private bool CanAccept()
        {
            var selectedStorageItems = _selectedTasks.Select(model => model.StorageItem);
            // Single-select needs exactly one node and multi-select needs at least one. For
            // example, two selected nodes with AllowMultiselect false give false, and _canOkFunc
            // is then not called.
            return _selectedTasks != null && (AllowMultiselect ? _selectedTasks.Any() : _selectedTasks.Count() == 1) && _canOkFunc(selectedStorageItems);
        }
    }
}
