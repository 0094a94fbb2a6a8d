/*
 * Dialog view model for picking a folder or template in a filtered object list and then saving
 * serialized template data, either by replacing an existing template or by creating a new one. The
 * constructor builds the list and its viewer and subscribes to selection changes. Those changes
 * are acted on only after the two-argument constructor has stored the data and shown the
 * new-template panel. Selection and name changes re-evaluate the submit command. Submit writes the
 * name and value attributes through a repository modifier and closes the view.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Tasks.Dialogs.TemplatesManagement;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Unity.Resolution;

namespace Welletec.Pilot.Client.TasksNext
{
    public partial class TaskTemplatesManagementViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly IContextWrapper _context;
        private readonly ObjectListViewerViewModel _objectsListViewerViewModel;
        private bool _isNewTemplatePanleVisible;
        private string _templateName;
        /// <summary>
        /// Assigned only by the two-argument constructor, so it stays null when the one-argument
        /// constructor is used; it is written as the template's value attribute on submit.
        /// </summary>
        private readonly string _templateData;
        private IObjectNodeViewModel _selectedItem;

        private readonly DelegateCommand _submitCommand;

        public TaskTemplatesManagementViewModel(IViewModelContext viewModelContext)
        {
            _context = viewModelContext.Context;
            // The list view model is resolved through the factory with two dependency overrides:
            // view properties holding a template type filter, and a fresh NodeViewModelFactory.
            var listViewModel = viewModelContext.ViewModelFactory.Create<TaskTemplatesObjectsListViewModel>(
                new DependencyOverride<ObjectsViewProperties>(
                    new ObjectsViewProperties(new TaskTemplatesTypeFilter(_context, viewModelContext.DialogService.UiThreadDispatcher), true)),
                new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()));

            _objectsListViewerViewModel = new ObjectListViewerViewModel(listViewModel, viewModelContext.EventAggregator,
                _context, viewModelContext.ConnectionListener, viewModelContext.ViewModelFactory,
                viewModelContext.DialogService) { VerticalToolbarViewModel = null };
            // The multi-select manager is given an EmptyZipManager rather than a working zip
            // manager.
            _objectsListViewerViewModel.SetMultiSelectManager(new MultiSelectManager(_context, viewModelContext.DialogService, new ExceptionInvoker(),
                new Welletec.Pilot.Client.ZipManager.EmptyZipManager(),
                viewModelContext.DialogService.UiThreadDispatcher));
            // CanSubmit is the can-execute predicate; it is re-queried only when
            // RaiseCanExecuteChanged is called from the property setters.
            _submitCommand = new DelegateCommand(Submit, CanSubmit);
            // Subscribed after the command exists, so selection handling can always raise
            // CanExecuteChanged on it.
            _objectsListViewerViewModel.SelectedNodesChanged += OnSelectedNodesChanged;
        }

        public TaskTemplatesManagementViewModel(IViewModelContext viewModelContext, string templateData) : this(viewModelContext)
        {
            _templateData = templateData;
            // Showing the panel also enables OnSelectedNodesChanged, which returns early while the
            // panel is hidden.
            IsNewTemplatePanleVisible = true;
        }

        public string Title => LocalizationResources.TaskTemplates;
        public IObjectListViewerViewModel ObjectListViewerViewModel => _objectsListViewerViewModel;

        public DelegateCommand SubmitCommand => _submitCommand;

        /// <summary>
        /// Mirrors the two branches of Submit. Editing needs a selected template node with Edit
        /// access. Creating needs a non-empty name, no selected item and a current parent with
        /// Create access. For example, with a folder open that grants Create, nothing selected and
        /// the name "Review", the result is true.
        /// </summary>
        private bool CanSubmit()
        {
            var currentParent = _objectsListViewerViewModel.CurrentParent as IObjectNodeViewModel;
            // SelectedTemplate is non-null only when SelectedItem is the same template node, so
            // reading SelectedItem.AccessLevel here cannot hit null.
            var canEdit = SelectedTemplate != null && SelectedItem.AccessLevel.HasFlag(AccessLevel.Edit);
            var canCreate = !string.IsNullOrEmpty(TemplateName) && SelectedItem == null && currentParent != null
                            && currentParent.AccessLevel.HasFlag(AccessLevel.Create);

            return canEdit || canCreate;
        }

        private void Submit()
        {
            // Replacing comes first: a selected, editable template is overwritten with the current
            // name and data, and creation is not considered.
            if (SelectedTemplate != null && SelectedItem.AccessLevel.HasFlag(AccessLevel.Edit))
            {
                // Both attributes are changed on one modifier and committed together by Apply.
                var modifier = _context.GetRepository().NewModifier();
                modifier.EditObject(SelectedTemplate.Id)
                    .SetAttribute("Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC", TemplateName)
                    .SetAttribute("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", _templateData);
                modifier.Apply();
                CloseView(true);
                return;
            }

            var currentParent = _objectsListViewerViewModel.CurrentParent as IObjectNodeViewModel;
            // The create conditions are checked again here because Submit can be reached without
            // the edit branch having applied.
            if (!string.IsNullOrEmpty(TemplateName) && SelectedItem == null && currentParent != null
                && currentParent.AccessLevel.HasFlag(AccessLevel.Create))
            {
                var repo = _context.GetRepository();
                var modifier = repo.NewModifier();
                // The new object gets a fresh id and is placed under the current parent. Its type
                // id is looked up by type name, and it is marked secret, which matches the create
                // caption on the button.
                modifier.CreateObject(Guid.NewGuid(), currentParent.Id, repo.GetType("Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5").Id)
                    .MakeSecret()
                    .SetAttribute("Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC", TemplateName)
                    .SetAttribute("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", _templateData);
                modifier.Apply();
            }
            // Closes with true even when neither branch wrote anything.
            CloseView(true);
        }

        public bool IsNewTemplatePanleVisible
        {
            get { return _isNewTemplatePanleVisible; }
            set
            {
                _isNewTemplatePanleVisible = value;
                NotifyOfPropertyChange(() => IsNewTemplatePanleVisible);
            }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                _templateName = value;
                NotifyOfPropertyChange(() => TemplateName);
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// No selected item means the button creates a secret template; any selected item switches
        /// it to the replace caption.
        /// </summary>
        public string SubmitButtonCaption => SelectedItem == null ? LocalizationResources.CreateAsSecretString : LocalizationResources.TaskTemplateReplace;

        public bool IsTemplateNameReadonly
        {
            get
            {
                // The name is editable only while the current parent grants Create access; without
                // a current parent it is read-only.
                var currentParent = _objectsListViewerViewModel.CurrentParent as IObjectNodeViewModel;
                return currentParent == null || !currentParent.AccessLevel.HasFlag(AccessLevel.Create);
            }
        }

        /// <summary>
        /// Narrows SelectedItem to nodes whose type is the task template type, and is null for
        /// folders and other objects.
        /// </summary>
        public IObjectNodeViewModel SelectedTemplate => IsTemplateItem(SelectedItem) ? SelectedItem : null;

        public IObjectNodeViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NotifyOfPropertyChange(() => SelectedTemplate);
                NotifyOfPropertyChange(() => IsTemplateNameReadonly);
                NotifyOfPropertyChange(() => SubmitButtonCaption);

                // Selecting a template copies its title into TemplateName. That setter already
                // raises CanExecuteChanged, so the early return avoids raising it twice.
                if (_selectedItem != null && IsTemplateItem(_selectedItem))
                {
                    TemplateName = _selectedItem.Title;
                    return;
                }
                RaiseCanExecuteChanged();
            }
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            if (!IsNewTemplatePanleVisible) return;

            var selectedNodes = e.SelectedNodes.ToList();
            // Only a single node other than the current parent counts as a selection. Selecting
            // two nodes, or the parent itself, sets SelectedItem to null, which turns the submit
            // action into create.
            SelectedItem = (selectedNodes.Count == 1 && selectedNodes[0] != _objectsListViewerViewModel.CurrentParent) ?  selectedNodes.First() as IObjectNodeViewModel : null;
        }

        private void RaiseCanExecuteChanged()
        {
            // Guards against calls made before the constructor has created the command.
            if (_submitCommand != null)
            {
                _submitCommand.RaiseCanExecuteChanged();
            }
        }

        private bool IsTemplateItem(IObjectNodeViewModel item)
        {
            // Recognises templates by comparing the node's type name with the template type name
            // used in Submit.
            return item != null && item.Type.Name == "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5";
        }

        public override string ToString()
        {
            return "TaskTemplatesManagementViewModel";
        }
    }
}
