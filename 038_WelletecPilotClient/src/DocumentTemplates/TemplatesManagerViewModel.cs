/*
 * View model of the document templates manager window. The constructor builds the object list with
 * a template type filter and a template node factory, wraps it in a list viewer without a vertical
 * toolbar, and attaches a multi-select manager that is given an empty zip manager. When the
 * selection changes, a files panel is created for the first selected node if its type is the
 * document template type, and cleared otherwise. AlwaysShowTemplate starts from the provider's
 * value, and every change, including the toggle command, is written back through the provider.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Linq;
using System.Windows.Input;
using Unity.Resolution;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    internal class TemplatesManagerViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly ObjectListViewerViewModel _objectsListViewerViewModel;
        private TemplateManagerFilesViewModel _documentFilesViewModel;
        private bool _alwaysShowTemplate;
        public DelegateCommand _changeAlwaysShowTemplatePropertyCommand;

        public TemplatesManagerViewModel(IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;

            var context = viewModelContext.Context;
            var eventAggregator = viewModelContext.EventAggregator;
            var connectionListener = viewModelContext.ConnectionListener;
            var viewModelFactory = viewModelContext.ViewModelFactory;

            // Read once; later changes to the setting made elsewhere do not update this copy.
            _alwaysShowTemplate = viewModelContext.DocumentTemplatesProvider.AlwaysShowTemplate();

            var objectsListViewModel = viewModelContext.ViewModelFactory.Create<TemplateObjectsListViewModel>(
                new DependencyOverride<ObjectsViewProperties>(
                    new ObjectsViewProperties(new DocumentTemplateTypeFilter(context, _viewModelContext.DialogService.UiThreadDispatcher), showColumnHeader: true)),
                new DependencyOverride<INodeViewModelFactory>(new TemplateObjectNodeViewModelFactory()));

            objectsListViewModel.SelectedNodesChanged += OnSelectedNodesChanged;

            _objectsListViewerViewModel = new ObjectListViewerViewModel(objectsListViewModel, eventAggregator,
                context, connectionListener, viewModelFactory, viewModelContext.DialogService)
            {
                VerticalToolbarViewModel = null
            };

            _objectsListViewerViewModel.NavigationControlViewModel.UpdateContextMenuViewModel(objectsListViewModel);

            var multiSelectManager = new MultiSelectManager(context, _viewModelContext.DialogService, new ExceptionInvoker(),
                new EmptyZipManager(), _viewModelContext.DialogService.UiThreadDispatcher);

            multiSelectManager.Initialize(viewModelContext.ReportExtension);
            _objectsListViewerViewModel.SetMultiSelectManager(multiSelectManager);

            _changeAlwaysShowTemplatePropertyCommand = new DelegateCommand(ChangeAlwaysShowTemplate);
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            // Cleared first, so the previous files panel is dropped even when nothing new is
            // shown, for example after deselecting or selecting a node of another type.
            DocumentFilesViewModel = null;

            // Only the first selected node counts; Cast throws if a selected node is not an
            // ObjectNodeViewModel.
            var item = e.SelectedNodes.Cast<ObjectNodeViewModel>().FirstOrDefault();
            if (item == null)
                return;

            // Only nodes whose type name matches this fixed name get a files panel.
            if (item.Type.Name == "Document_template_89B9E233-A6F9-4B9C-B970-55B3B3A77CED")
                DocumentFilesViewModel = new TemplateManagerFilesViewModel(item.StorageItem, _viewModelContext);
        }

        /// <summary>
        /// Flips the flag through the property setter so that the change notification and the save
        /// both happen.
        /// </summary>
        private void ChangeAlwaysShowTemplate()
        {
            AlwaysShowTemplate = !AlwaysShowTemplate;
        }

        public ICommand ChangeAlwaysShowTemplatePropertyCommand => _changeAlwaysShowTemplatePropertyCommand;

        public bool AlwaysShowTemplate
        {
            get { return _alwaysShowTemplate; }
            // Writes through on every set, even when the value is unchanged, and raises the
            // notification before the provider call.
            set
            {
                _alwaysShowTemplate = value;
                NotifyOfPropertyChange("AlwaysShowTemplate");
                _viewModelContext.DocumentTemplatesProvider.CommitAlwaysShowTemplateSettings(_alwaysShowTemplate);
            }
        }

        public IObjectListViewerViewModel ObjectListViewerViewModel => _objectsListViewerViewModel;

        public string Title => Resources.DocumentTemplatesManager;

        public TemplateManagerFilesViewModel DocumentFilesViewModel
        {
            get { return _documentFilesViewModel; }
            // Private setter: only selection changes replace the panel, and each replacement
            // raises a change notification for the binding.
            private set { _documentFilesViewModel = value; NotifyOfPropertyChange("DocumentFilesViewModel"); }
        }
    }
}
