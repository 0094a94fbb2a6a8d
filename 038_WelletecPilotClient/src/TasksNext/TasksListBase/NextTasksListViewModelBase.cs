/*
 * Holds a task tree, keeps its selection, and turns menu and toolbar commands into dialogs or
 * repository edits. Selection lives on the nodes themselves (IsSelected): SetSelectedNodes writes
 * it across the whole tree and SelectedTasks reads it back by walking the tree. Every
 * selection-dependent command predicate must therefore be re-queried after SetSelectedNodes, which
 * does this before it calls the UpdateTaskToolbar and UpdateTaskDetails hooks. Creating commands
 * build a dialog view model through a virtual Create... method and pass it to Show. The sub-item
 * variants take the first selected node's object as the parent. State changes go straight to the
 * repository, one modifier per task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.Client.TasksNext.Utils;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using IExtensionsService = Welletec.Pilot.Common.IExtensionsService;
using INextTaskTreeNode = Welletec.Pilot.ClientCore.INextTaskTreeNode;
using ITaskTemplatesProvider = Welletec.Pilot.ProjectionsRepository.ITaskTemplatesProvider;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    /// <summary>
    /// A list of task nodes (tasks, workflows and their stages) sorted by the list's comparers,
    /// with the commands its menus and toolbar offer: new tasks and workflows (from a type or a
    /// template, at the top or below the selected task), editing a workflow, state transitions,
    /// copying a link and navigating. The Create... methods make the dialog's view model and the
    /// commands show it, so a subclass can prepare the dialog (e.g. attach its document) first.
    /// </summary>
    abstract class NextTasksListViewModelBase : PropertyChangedBase, INextTasksListViewModel, INextTaskDetailsOwner, INextTasksList
    {
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IMultiSelectManager _multiSelectManager;
        /// <summary>
        /// The root node collection, ordered by NextTaskTreeNodeCreatedComparer as constructed.
        /// </summary>
        protected readonly SortedTreeNodesCollection<NextTaskTreeNode> _tasks;
        protected readonly LucineFieldNameMapper _sortFieldMapper = new LucineFieldNameMapper();
        protected SortStateS _sortState;
        /// <summary>
        /// The backing field shared by ShowTaskGroupingsCollapsed and ShowWorkflowsCollapsed.
        /// </summary>
        protected bool _showTaskGroupingsCollapsed;
        protected Guid _taskToSelectId;
        private bool _isLoading;
        private bool _isHidingRevokedChildren;
        private bool _isHidingCompletedChildren;
        private bool _groupByWorkflowsAndStages;

        private readonly DelegateCommand<INType> _createNewTaskCommand;
        private readonly DelegateCommand<INType> _createNewWorkflowCommand;
        private readonly DelegateCommand<INType> _createNewSubTaskCommand;
        private readonly DelegateCommand<INType> _createNewSubWorkflowCommand;
        private readonly DelegateCommand<TemplateValue> _createTaskFromTemplateCommand;
        private readonly DelegateCommand<TemplateValue> _createWorkflowFromTemplateCommand;
        private readonly DelegateCommand<TemplateValue> _createSubTaskFromTemplateCommand;
        private readonly DelegateCommand<TemplateValue> _createSubWorkflowFromTemplateCommand;
        private readonly DelegateCommand _editWorkflowCommand;
        private readonly DelegateCommand<StateTransitionCommandArg> _setStateCommand;
        private readonly DelegateCommand<IObject> _copyLinkCommand;
        private readonly DelegateCommand<IObject> _navigateCommand;

        protected NextTasksListViewModelBase(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
        {
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _multiSelectManager = multiSelectManager ?? throw new ArgumentNullException(nameof(multiSelectManager));
            Repository = viewModelContext.Context.GetRepository();
            TaskTypesService = new RepositoryTaskTypesService(Repository, viewModelContext.DialogService.UiThreadDispatcher);
            TaskGroupingsExpandedStateManager = new TaskGroupingsExpandedStateManager();
            GroupDescriptions = new ObservableCollection<GroupDescription>();
            _tasks = new SortedTreeNodesCollection<NextTaskTreeNode>(new RootNextTaskTreeNode(viewModelContext), NextTaskTreeNodeCreatedComparer.Instance);

            _createNewTaskCommand = new DelegateCommand<INType>(type => Show(CreateNewTask(type)));
            _createNewWorkflowCommand = new DelegateCommand<INType>(type => Show(CreateNewWorkflow(type)));
            // The sub-item commands are enabled only with exactly one selected node, whose object
            // becomes the parent; SetSelectedNodes re-queries them.
            _createNewSubTaskCommand = new DelegateCommand<INType>(type => Show(CreateNewSubTask(type)), _ => SelectedTasks.Count == 1);
            _createNewSubWorkflowCommand = new DelegateCommand<INType>(type => Show(CreateNewSubWorkflow(type)), _ => SelectedTasks.Count == 1);
            _createTaskFromTemplateCommand = new DelegateCommand<TemplateValue>(template => Show(CreateTaskFromTemplate(template)));
            _createWorkflowFromTemplateCommand = new DelegateCommand<TemplateValue>(template => Show(CreateWorkflowFromTemplate(template)));
            _createSubTaskFromTemplateCommand = new DelegateCommand<TemplateValue>(template => Show(CreateSubTaskFromTemplate(template)), _ => SelectedTasks.Count == 1);
            _createSubWorkflowFromTemplateCommand = new DelegateCommand<TemplateValue>(template => Show(CreateSubWorkflowFromTemplate(template)), _ => SelectedTasks.Count == 1);
            _editWorkflowCommand = new DelegateCommand(EditWorkflow, CanEditWorkflow);
            // A null argument, state or attribute name arrives here as null, and SetState then
            // does nothing.
            _setStateCommand = new DelegateCommand<StateTransitionCommandArg>(
                arg => SetState(arg?.StateTo?.Id, arg?.AttrName, SelectedTasks, _viewModelContext));
            // A null object disables both object commands, so their actions always receive a
            // non-null object.
            _copyLinkCommand = new DelegateCommand<IObject>(obj => _viewModelContext.PilotStorage.CopyLinkToClipboard(new[] { obj }), obj => obj != null);
            _navigateCommand = new DelegateCommand<IObject>(obj => _viewModelContext.Context.GetNavigationProvider().ShowObject(obj.Id), obj => obj != null);
        }

        #region properties

        public IProjectionsRepository Repository { get; }

        public IViewModelContext ViewModelContext => _viewModelContext;

        public ITaskTypesService TaskTypesService { get; }

        public ITaskTemplatesProvider TaskTemplatesProvider => _viewModelContext.TaskTemplatesProvider;

        public IExtensionsService ExtensionsService => _viewModelContext.ExtensionsObserver;

        public ITaskGroupingsExpandedStateManager TaskGroupingsExpandedStateManager { get; }

        public ObservableCollection<GroupDescription> GroupDescriptions { get; }

        /// <summary>
        /// The top-level nodes, kept in the order of the list's sort comparers.
        /// </summary>
        public SortedTreeNodesCollection<NextTaskTreeNode> Tasks => _tasks;

        /// <summary>
        /// The selected nodes, top-level or below, taken afresh on every read.
        /// </summary>
        public List<INextTaskTreeNode> SelectedTasks
        {
            // A node's IsSelected is the only selection state, so the list is rebuilt on each read
            // with a full walk of every subtree; CanEditWorkflow reads it once into a local.
            get
            {
                var selected = new List<INextTaskTreeNode>();
                foreach (var node in _tasks)
                    node.TraverseTaskTreeWithAction(x =>
                    {
                        if (x.IsSelected)
                            selected.Add(x);
                    });
                return selected;
            }
        }

        /// <summary>
        /// The interface's read-only view is this same freshly built list.
        /// </summary>
        IReadOnlyList<INextTaskTreeNode> INextTasksListViewModel.SelectedTasks => SelectedTasks;

        /// <summary>
        /// Newest first, sorted on the DObject.Created field.
        /// </summary>
        public SortStateS DefaultSortingState => new SortStateS("DObject.Created", ListSortDirection.Descending);

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public virtual bool AllowCollapseNodes => true;

        public virtual bool IsHidingRevokedChildren
        {
            get => _isHidingRevokedChildren;
            set
            {
                _isHidingRevokedChildren = value;
                NotifyOfPropertyChange(nameof(IsHidingRevokedChildren));
            }
        }

        public virtual bool IsHidingCompletedChildren
        {
            get => _isHidingCompletedChildren;
            set
            {
                _isHidingCompletedChildren = value;
                NotifyOfPropertyChange(nameof(IsHidingCompletedChildren));
            }
        }

        /// <summary>
        /// A read-only alias of the same backing field; setting ShowTaskGroupingsCollapsed raises a
        /// change only for its own name.
        /// </summary>
        public bool ShowWorkflowsCollapsed => _showTaskGroupingsCollapsed;

        public virtual bool ShowTaskGroupingsCollapsed
        {
            get => _showTaskGroupingsCollapsed;
            set
            {
                _showTaskGroupingsCollapsed = value;
                // The manager receives the negation, so collapsed = true makes groupings default
                // to not expanded.
                TaskGroupingsExpandedStateManager.UpdateDefaultState(!_showTaskGroupingsCollapsed);
                NotifyOfPropertyChange(nameof(ShowTaskGroupingsCollapsed));
            }
        }

        public virtual bool GroupByWorkflowsAndStages
        {
            get => _groupByWorkflowsAndStages;
            set
            {
                _groupByWorkflowsAndStages = value;
                NotifyOfPropertyChange(nameof(GroupByWorkflowsAndStages));
            }
        }

        #endregion

        #region commands

        public abstract ICommand OnTaskDoubleClickCommand { get; }
        public ICommand CreateNewTaskCommand => _createNewTaskCommand;
        public ICommand CreateNewWorkflowCommand => _createNewWorkflowCommand;
        public ICommand CreateNewSubTaskCommand => _createNewSubTaskCommand;
        public ICommand CreateNewSubWorkflowCommand => _createNewSubWorkflowCommand;
        public ICommand CreateTaskFromTemplateCommand => _createTaskFromTemplateCommand;
        public ICommand CreateWorkflowFromTemplateCommand => _createWorkflowFromTemplateCommand;
        public ICommand CreateSubTaskFromTemplateCommand => _createSubTaskFromTemplateCommand;
        public ICommand CreateSubWorkflowFromTemplateCommand => _createSubWorkflowFromTemplateCommand;
        public ICommand EditWorkflowCommand => _editWorkflowCommand;
        public ICommand SetStateCommand => _setStateCommand;
        public ICommand CopyLinkCommand => _copyLinkCommand;
        public ICommand NavigateCommand => _navigateCommand;

        #endregion

        #region selection

        /// <summary>
        /// Selects exactly the nodes in the selection (none for null) and refreshes what depends on
        /// the selection.
        /// </summary>
        public virtual void SetSelectedNodes(IList selection)
        {
            // OfType drops items that are not task nodes, and a null selection selects nothing.
            // Example: [nodeA, "text", nodeB] selects nodeA and nodeB and clears every other node
            // in the tree.
            var selected = selection?.OfType<INextTaskTreeNode>().ToList() ?? new List<INextTaskTreeNode>();
            foreach (var node in _tasks)
                node.TraverseTaskTreeWithAction(x => x.IsSelected = selected.Contains(x));

            // Only the four sub-item commands and EditWorkflow have selection predicates, so only
            // they are re-queried; SetState reads the selection when it runs.
            NotifyOfPropertyChange(nameof(SelectedTasks));
            _createNewSubTaskCommand.RaiseCanExecuteChanged();
            _createNewSubWorkflowCommand.RaiseCanExecuteChanged();
            _createSubTaskFromTemplateCommand.RaiseCanExecuteChanged();
            _createSubWorkflowFromTemplateCommand.RaiseCanExecuteChanged();
            _editWorkflowCommand.RaiseCanExecuteChanged();
            // The hooks run last, so overrides see the final selection and fresh command states.
            UpdateTaskToolbar();
            UpdateTaskDetails();
        }

        /// <summary>
        /// Selects the node of this task when the list shows it.
        /// </summary>
        public bool SelectNode(Guid id)
        {
            // An empty id never matches a node.
            if (id == Guid.Empty)
                return false;

            INextTaskTreeNode found = null;
            foreach (var node in _tasks)
                node.TraverseTaskTreeWithAction(x =>
                {
                    // The first match in walk order is kept, though the traversal still visits the
                    // rest of the tree; the null-conditional skips nodes without a StorageItem.
                    if (found == null && x.StorageItem?.Id == id)
                        found = x;
                });

            if (found == null)
                return false;

            // Going through SetSelectedNodes deselects everything else and raises the same
            // refreshes a user's selection does.
            SetSelectedNodes(new List<INextTaskTreeNode> { found });
            return true;
        }

        #endregion

        /// <summary>
        /// An empty hook that SetSelectedNodes calls after every selection change; subclasses
        /// override it.
        /// </summary>
        public virtual void UpdateTaskToolbar()
        {
        }

        /// <summary>
        /// An empty hook called right after UpdateTaskToolbar on every selection change.
        /// </summary>
        public virtual void UpdateTaskDetails()
        {
        }

        /// <summary>
        /// Disposes and drops every node.
        /// </summary>
        protected void ClearTasksList()
        {
            // A snapshot is iterated, so a change to _tasks during Dispose cannot break the loop;
            // Clear runs only after every node is disposed.
            foreach (var node in _tasks.ToList())
                node.Dispose();
            _tasks.Clear();
        }

        protected IReadOnlyDictionary<int, INPerson> GetPeopleByPositions()
        {
            return Repository.GetPeopleByPositions();
        }

        #region creating and editing

        protected virtual CreateNextTaskDialogViewModel CreateNewTask(INType type)
        {
            // A null parent makes a top-level task.
            return new CreateNextTaskDialogViewModel(type, null, _viewModelContext, this);
        }

        protected virtual CreateNextTaskDialogViewModel CreateNewSubTask(INType type)
        {
            return new CreateNextTaskDialogViewModel(type, SelectedParent(), _viewModelContext, this);
        }

        protected virtual WorkflowDialogViewModel CreateNewWorkflow(INType type)
        {
            return new WorkflowDialogViewModel(type, null, _viewModelContext, this);
        }

        protected virtual WorkflowDialogViewModel CreateNewSubWorkflow(INType type)
        {
            return new WorkflowDialogViewModel(type, SelectedParent(), _viewModelContext, this);
        }

        protected virtual CreateNextTaskDialogViewModel CreateTaskFromTemplate(TemplateValue template)
        {
            // The dialog's type comes from the template's TypeId, and TemplateFiller then fills
            // the dialog from the template, given a fresh empty name set on each call.
            var viewModel = new CreateNextTaskDialogViewModel(Repository.GetType(template.TypeId), null, _viewModelContext, this);
            TemplateFiller.Fill(template, viewModel, new HashSet<string>());
            return viewModel;
        }

        protected virtual WorkflowDialogViewModel CreateWorkflowFromTemplate(TemplateValue template)
        {
            return CreateWorkflowFromTemplate(template, null);
        }

        /// <summary>
        /// The workflow dialog of a template, with these nodes attached besides the template's
        /// own attachments.
        /// </summary>
        protected WorkflowDialogViewModel CreateWorkflowFromTemplate(TemplateValue template, List<INodeViewModel> attachments)
        {
            // SetAttachments runs after TemplateFiller.Fill; a null list leaves the filled dialog
            // untouched.
            var viewModel = new WorkflowDialogViewModel(Repository.GetType(template.TypeId), null, _viewModelContext, this);
            TemplateFiller.Fill(template, viewModel, new HashSet<string>());
            if (attachments != null)
                viewModel.SetAttachments(attachments);
            return viewModel;
        }

        /// <summary>
        /// Private, unlike the top-level template factories, so subclasses cannot reshape the two
        /// sub-item template dialogs.
        /// </summary>
        private CreateNextTaskDialogViewModel CreateSubTaskFromTemplate(TemplateValue template)
        {
            var viewModel = new CreateNextTaskDialogViewModel(Repository.GetType(template.TypeId), SelectedParent(), _viewModelContext, this);
            TemplateFiller.Fill(template, viewModel, new HashSet<string>());
            return viewModel;
        }

        private WorkflowDialogViewModel CreateSubWorkflowFromTemplate(TemplateValue template)
        {
            var viewModel = new WorkflowDialogViewModel(Repository.GetType(template.TypeId), SelectedParent(), _viewModelContext, this);
            TemplateFiller.Fill(template, viewModel, new HashSet<string>());
            return viewModel;
        }

        private void EditWorkflow()
        {
            // Uses the first selected node; an empty selection or a non-workflow object returns
            // without a dialog.
            var workflow = SelectedTasks.FirstOrDefault()?.StorageItem;
            if (workflow == null || !workflow.Type.IsWorkflowType())
                return;

            // Editing passes the existing object and its parent, where creation passes a type.
            Show(new WorkflowDialogViewModel(workflow, workflow.Parent, _viewModelContext, this));
        }

        private bool CanEditWorkflow()
        {
            var selected = SelectedTasks;
            // True only for exactly one selected node whose object has a workflow type.
            return selected.Count == 1 && selected[0].StorageItem.Type.IsWorkflowType();
        }

        /// <summary>
        /// Sets the state attribute of each selected task to the state, one change a task; no
        /// state changes nothing.
        /// </summary>
        protected virtual void SetState(Guid? stateId, string attrName, List<INextTaskTreeNode> selectedTasks, IViewModelContext viewModelContext)
        {
            // An empty attribute name also returns before any modifier is made.
            if (stateId == null || string.IsNullOrEmpty(attrName))
                return;

            var repository = viewModelContext.Context.GetRepository();
            // Each task's modifier is applied before the next task starts, so if Apply throws
            // partway, the tasks before it are already changed.
            foreach (var task in selectedTasks)
            {
                var modifier = repository.NewNextTaskModifier();
                modifier.EditTask(task.StorageItem.Id).SetAttribute(attrName, stateId.Value);
                modifier.Apply();
            }
        }

        /// <summary>
        /// The first selected node's object; the sub-item commands are enabled only when exactly
        /// one node is selected.
        /// </summary>
        private IObject SelectedParent()
        {
            return SelectedTasks.FirstOrDefault()?.StorageItem;
        }

        private void Show(object dialogViewModel)
        {
            // A null dialog model is dropped, so an overriding Create... method can return null to
            // show nothing.
            if (dialogViewModel != null)
                _viewModelContext.DialogService.ShowStandaloneDialog(dialogViewModel, DialogOptions.PureWindowDialogOptions);
        }

        #endregion
    }
}
