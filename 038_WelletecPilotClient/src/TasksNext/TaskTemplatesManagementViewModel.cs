using System;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// The task templates dialog: a list of the task templates and their folders. Opened with
    /// template data, it saves that data as a new template in the open folder or over the selected
    /// template; opened on a template folder, the user picks a template there (SelectedTemplate,
    /// read once the dialog closed with true).
    /// </summary>
    public class TaskTemplatesManagementViewModel : PropertyChangedBase, ITitleProvider
    {
        private const string TemplateTypeName = "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5";
        private const string TemplateNameAttribute = "Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC";
        private const string TemplateValueAttribute = "Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054";

        private readonly IContextWrapper _context;
        private readonly ObjectListViewerViewModel _objectsListViewerViewModel;
        private readonly bool _isNewTemplatePanelVisible;
        private readonly string _templateData;
        private readonly DelegateCommand _submitCommand;
        private string _templateName;
        private IObjectNodeViewModel _selectedItem;

        private TaskTemplatesManagementViewModel(IViewModelContext viewModelContext)
        {
            _context = viewModelContext.Context;
            var listViewModel = new TemplatesListViewModel(viewModelContext,
                new ObjectsViewProperties(new TaskTemplatesTypeFilter(_context, viewModelContext.DialogService.UiThreadDispatcher), showColumnHeader: true),
                new NodeViewModelFactory());

            _objectsListViewerViewModel = new ObjectListViewerViewModel(listViewModel, viewModelContext.EventAggregator,
                _context, viewModelContext.ConnectionListener, viewModelContext.ViewModelFactory, viewModelContext.DialogService)
            {
                VerticalToolbarViewModel = null
            };
            var multiSelectManager = new MultiSelectManager(_context, viewModelContext.DialogService, new ExceptionInvoker(),
                new EmptyZipManager(), viewModelContext.DialogService.UiThreadDispatcher);
            multiSelectManager.Initialize(viewModelContext.ReportExtension);
            _objectsListViewerViewModel.SetMultiSelectManager(multiSelectManager);

            _submitCommand = new DelegateCommand(Submit, CanSubmit);
            _objectsListViewerViewModel.SelectedNodesChanged += OnSelectedNodesChanged;
        }

        /// <summary>
        /// Saves the serialized task or workflow template: the save panel is shown.
        /// </summary>
        public TaskTemplatesManagementViewModel(IViewModelContext viewModelContext, string templateData) : this(viewModelContext)
        {
            _templateData = templateData;
            _isNewTemplatePanelVisible = true;
        }

        /// <summary>
        /// Picks a template: the list opens on the folder.
        /// </summary>
        public TaskTemplatesManagementViewModel(IViewModelContext viewModelContext, TemplateFolder folder) : this(viewModelContext)
        {
            if (folder != null)
                _objectsListViewerViewModel.ShowNode(new NavigationTarget(folder.Id), true);
        }

        public string Title => Resources.TaskTemplates;

        public IObjectListViewerViewModel ObjectListViewerViewModel => _objectsListViewerViewModel;

        public DelegateCommand SubmitCommand => _submitCommand;

        public bool IsNewTemplatePanleVisible => _isNewTemplatePanelVisible;

        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                _templateName = value;
                NotifyOfPropertyChange(() => TemplateName);
                _submitCommand.RaiseCanExecuteChanged();
            }
        }

        public string SubmitButtonCaption => SelectedItem == null ? Resources.CreateAsSecretString : Resources.TaskTemplateReplace;

        /// <summary>
        /// The name box is read-only when no folder is open or the folder lacks Create rights.
        /// </summary>
        public bool IsTemplateNameReadonly
        {
            get
            {
                var currentParent = _objectsListViewerViewModel.CurrentParent as IObjectNodeViewModel;
                return currentParent == null || !currentParent.AccessLevel.HasFlag(AccessLevel.Create);
            }
        }

        public IObjectNodeViewModel SelectedTemplate => IsTemplateItem(SelectedItem) ? SelectedItem : null;

        public IObjectNodeViewModel SelectedItem
        {
            get { return _selectedItem; }
            private set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NotifyOfPropertyChange(() => SelectedTemplate);
                NotifyOfPropertyChange(() => IsTemplateNameReadonly);
                NotifyOfPropertyChange(() => SubmitButtonCaption);

                if (_isNewTemplatePanelVisible && IsTemplateItem(_selectedItem))
                {
                    TemplateName = _selectedItem.Title;
                    return;
                }
                _submitCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Picking needs a selected template. Saving: replacing needs a selected template with Edit
        /// rights; creating needs a name, no selection, and an open folder granting Create.
        /// </summary>
        private bool CanSubmit()
        {
            if (!_isNewTemplatePanelVisible)
                return SelectedTemplate != null;

            var currentParent = _objectsListViewerViewModel.CurrentParent as IObjectNodeViewModel;
            var canEdit = SelectedTemplate != null && SelectedItem.AccessLevel.HasFlag(AccessLevel.Edit);
            var canCreate = !string.IsNullOrEmpty(TemplateName) && SelectedItem == null && currentParent != null
                            && currentParent.AccessLevel.HasFlag(AccessLevel.Create);
            return canEdit || canCreate;
        }

        private void Submit()
        {
            if (!_isNewTemplatePanelVisible)
            {
                CloseView(SelectedTemplate != null);
                return;
            }

            if (SelectedTemplate != null && SelectedItem.AccessLevel.HasFlag(AccessLevel.Edit))
            {
                var modifier = _context.GetRepository().NewModifier();
                modifier.EditObject(SelectedTemplate.Id)
                    .SetAttribute(TemplateNameAttribute, TemplateName)
                    .SetAttribute(TemplateValueAttribute, _templateData);
                modifier.Apply();
                CloseView(true);
                return;
            }

            var currentParent = _objectsListViewerViewModel.CurrentParent as IObjectNodeViewModel;
            if (!string.IsNullOrEmpty(TemplateName) && SelectedItem == null && currentParent != null
                && currentParent.AccessLevel.HasFlag(AccessLevel.Create))
            {
                var repo = _context.GetRepository();
                var modifier = repo.NewModifier();
                modifier.CreateObject(Guid.NewGuid(), currentParent.Id, repo.GetType(TemplateTypeName).Id)
                    .MakeSecret()
                    .SetAttribute(TemplateNameAttribute, TemplateName)
                    .SetAttribute(TemplateValueAttribute, _templateData);
                modifier.Apply();
            }
            CloseView(true);
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            // Only a single selected node that is not the open folder itself counts.
            var selectedNodes = e.SelectedNodes.ToList();
            SelectedItem = selectedNodes.Count == 1 && selectedNodes[0] != _objectsListViewerViewModel.CurrentParent
                ? selectedNodes[0] as IObjectNodeViewModel
                : null;
        }

        private static bool IsTemplateItem(IObjectNodeViewModel item)
        {
            return item != null && item.Type.Name == TemplateTypeName;
        }

        public override string ToString()
        {
            return "TaskTemplatesManagementViewModel";
        }

        /// <summary>
        /// The list starts at the task templates' root, whatever root the base supplies; it has no
        /// toolbar.
        /// </summary>
        private class TemplatesListViewModel : ObjectsListViewModel
        {
            public TemplatesListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
                : base(viewModelContext, viewProperties, nodeFactory)
            {
            }

            protected override IObjectListToolbarFiller ToolbarFiller => null;

            protected override NodeViewModel CreateRootNode(IObject root, IContext context)
            {
                return new RootNodeViewModel(context.GetRepository().GetObject(DObject.TaskTemplateRootId), _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, this);
            }
        }
    }
}
