/*
 * View model for a dialog that selects tasks. It hosts a task viewer and copies the viewer's
 * selection into its own list. The OK command is enabled only when the number selected fits the
 * multiselect mode and the caller's predicate accepts the selected storage items. Accepting closes
 * the view with a true result. The command caption and the title come from resources, and
 * SetOkCommandCaption can replace the caption.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.TasksList;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.Tasks.TasksExplorer
{
    internal class TasksExplorerViewModel: PropertyChangedBase, ITitleProvider
    {
        private readonly DelegateCommand _okCommand;
        private readonly System.Func<IEnumerable<IObject>, bool> _canOkFunc;
        private List<INextTaskTreeNode> _selectedTasks = new List<INextTaskTreeNode>();
        private bool _allowMultiselect;

        public TasksExplorerViewModel(IViewModelContext viewModelContext, IDocumentSigner documentSigner, System.Func<IEnumerable<IObject>, bool> canOkFunc)
        {
            _canOkFunc = canOkFunc;

            TaskViewerViewModel = new TaskExplorerViewerViewModel(
                viewModelContext, documentSigner, new NullableTitleChangeProvider(),
                new NextTaskNodeFactory(viewModelContext));
            TaskViewerViewModel.SelectedNodesChanged += TaskViewerViewModelSelectedNodesChanged1;

            _okCommand = new DelegateCommand(Accept, CanAccept) { Caption = Resources.SelectString};
            Title = Resources.SelectingTasks;

        }
        
        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string Title { get; set; }

        public TaskExplorerViewerViewModel TaskViewerViewModel { get; private set; }
        
        public IEnumerable<INextTaskTreeNode> SelectedTasks => _selectedTasks;
        public ICommand OkCommand => _okCommand;

        public void SetOkCommandCaption(string okCommandCaption)
        {
            _okCommand.Caption = okCommandCaption;
        }

        private void TaskViewerViewModelSelectedNodesChanged1(object sender, NextTaskViewerViewModel.NextSelectedTaskNodesChangedEventArgs e)
        {
            // ToList takes a snapshot of the selection; RaiseCanExecuteChanged then makes the
            // bound OK button query CanAccept again.
            _selectedTasks = e.SelectedTasks.ToList();
            _okCommand.RaiseCanExecuteChanged();
        }

        private void Accept()
        {
            CloseView(true);
        }

        public bool AllowMultiselect
        {
            get
            {
                return _allowMultiselect;
            }
            set
            {
                _allowMultiselect = value;
                NotifyOfPropertyChange(nameof(AllowMultiselect));
            }
        }

        private bool CanAccept()
        {
            var objects = _selectedTasks?.Select(model => model.StorageItem);
            // && binds tighter than ||, so the test means multiselect with at least one selection,
            // or single mode with exactly one. For example, single mode with two tasks selected
            // returns false without calling the predicate.
            if ((AllowMultiselect && _selectedTasks?.Any() == true || !AllowMultiselect && _selectedTasks?.Count() == 1) == true)
            {
                // The predicate receives a lazy projection to StorageItem, which is evaluated only
                // as the predicate enumerates it.
                return _canOkFunc.Invoke(objects);
            }

            return false;
        }        
    }
}
