/*
 * Dialog view model for picking tasks. It hosts a task viewer, tracks the viewer's current
 * selection and enables the OK command only for an acceptable selection. Each selection change
 * replaces the tracked list and re-evaluates the command. The final check goes to the
 * caller-supplied predicate, which receives the storage objects behind the selected nodes.
 * Accepting closes the view with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.TasksNext.TasksExplorer
{
	class TasksExplorerViewModel : PropertyChangedBase, ITitleProvider
	{
		private readonly DelegateCommand _okCommand;
		/// <summary>
		/// Caller predicate deciding whether the selected objects may be accepted; CanAccept calls
		/// it only after the selection-count rule passes.
		/// </summary>
		private readonly Func<IEnumerable<IObject>, bool> _canOkFunc;
		private List<INextTaskTreeNode> _selectedTasks = new List<INextTaskTreeNode>();

		public TasksExplorerViewModel(IViewModelContext viewModelContext, IDocumentSigner documentSigner, Func<IEnumerable<IObject>, bool> canOkFunc)
		{
			_canOkFunc = canOkFunc;
			TaskViewerViewModel = new TaskExplorerViewerViewModel(viewModelContext, documentSigner, new NullableTitleChangeProvider(), new NextTaskNodeFactory(viewModelContext));
			TaskViewerViewModel.SelectedNodesChanged += TaskViewerViewModelSelectedNodesChanged1;
			_okCommand = new DelegateCommand(Accept, CanAccept) { Caption = Resources.SelectString };
			Title = Resources.SelectingTasks;
		}

		public string Title { get; set; }

		public TaskExplorerViewerViewModel TaskViewerViewModel { get; private set; }

		public IEnumerable<INextTaskTreeNode> SelectedTasks
		{
			get { return _selectedTasks; }
		}

		public ICommand OkCommand
		{
			get { return _okCommand; }
		}

		public void SetOkCommandCaption(string okCommandCaption)
		{
			_okCommand.Caption = okCommandCaption;
		}

		private void TaskViewerViewModelSelectedNodesChanged1(object sender, NextSelectedTaskNodesChangedEventArgs e)
		{
			// Copied into a list so SelectedTasks and CanAccept work from a fixed snapshot of this
			// selection.
			_selectedTasks = e.SelectedTasks.ToList();
			_okCommand.RaiseCanExecuteChanged();
		}

		private void Accept()
		{
			CloseView(true);
		}

		private bool _allowMultiselect;

		public bool AllowMultiselect
		{
			get
			{
				return _allowMultiselect;
			}
			set
			{
				_allowMultiselect = value;
				NotifyOfPropertyChange("AllowMultiselect");
			}
		}

		/// <summary>
		/// With multiselect, any non-empty selection passes the count rule; otherwise exactly one
		/// task must be selected. For example, two selected tasks without multiselect disable OK
		/// without consulting the predicate.
		/// </summary>
		private bool CanAccept()
		{
			// Select is lazy, so storage items are only read if the predicate is actually called.
			var selectedObjects = _selectedTasks.Select(model => model.StorageItem);
			if (_selectedTasks != null && (AllowMultiselect ? _selectedTasks.Any() : _selectedTasks.Count() == 1))
			{
				return _canOkFunc(selectedObjects);
			}
			return false;
		}
	}
}
