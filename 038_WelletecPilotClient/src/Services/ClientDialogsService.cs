/*
 * Exposes the client's dialogs through one process-wide object. A view-model context supplies the
 * repository context, the dialog service and the connection listener, and most methods pass their
 * arguments straight to the dialog service, adding the repository or default options. Dialogs that
 * start from object ids first resolve them through an ObjectsLoader and open the dialog from its
 * callback. The typed document selector screens each selection with CanAddDocument before OK is
 * allowed. The create-object dialog folds a set of changes into one attribute map and one relation
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using J2N.Collections.ObjectModel;
using Welletec.Pilot.Controls.Dialogs.DialogService;

namespace Welletec.Pilot.Client.Services
{
    public class ClientDialogsService : IClientDialogsService
    {
        private readonly Common.IViewModelContext _viewModelContext;
        private readonly IContext _context;
        private readonly IDialogService _dialogService;
        private readonly IConnectionListener _connectionListener;

        /// <summary>
        /// The first call creates the shared instance. Later calls return that same instance and
        /// ignore their argument, so the first view-model context passed in is the one used.
        /// </summary>
        public static ClientDialogsService CreateInstance(Common.IViewModelContext viewModelContext)
        {
            Instance = Instance ?? new ClientDialogsService(viewModelContext);
            // Instance is only assigned here, always to a ClientDialogsService, so this cast
            // holds.
            return (ClientDialogsService)Instance;
        }


        private ClientDialogsService()
        {

        }

        private ClientDialogsService(Common.IViewModelContext viewModelContext)
        {
            // A null context throws before any field is read from it. All three dependencies are
            // taken from the context once and kept.
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _context = _viewModelContext.Context;
            _dialogService = _viewModelContext.DialogService;
            _connectionListener = _viewModelContext.ConnectionListener;
        }

        /// <summary>
        /// Stays null until CreateInstance has run once.
        /// </summary>
        public static IClientDialogsService Instance { get; private set; }

        public IContextThreadDispatcher Dispatcher =>
            _dialogService.UiThreadDispatcher;

        public void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds, DialogOptions options)
        {
            // The loader gets the repository, the connection listener and the UI dispatcher. Its
            // callback receives the loaded objects, which are passed as a list to the
            // sharing-settings dialog.
            var objectsLoader = new ObjectsLoader(_context.GetRepository(), _connectionListener, _dialogService.UiThreadDispatcher);
            objectsLoader.Load(objectIds, objects => SharingSettingsViewModel.ShowSharingSettingsDialog(_viewModelContext, objects.ToList(), false, options));
        }

        /// <summary>
        /// Sets ShowGroups to false so groups are hidden. ShowOrganisationUnitSelectorDialog makes
        /// the same call with groups shown.
        /// </summary>
        public IEnumerable<int> ShowPositionSelectorDialog(DialogOptions options)
        {
            return _dialogService.ShowOrganisationUnitsPickerDialog(_context.GetRepository(), new PositionDialogOption(options)
            {
                ShowGroups = false
            });
        }

        public IEnumerable<int> ShowPositionSelectorDialogWithOptions(PositionDialogOption positionDialogOptions)
        {
            return _dialogService.ShowOrganisationUnitsPickerDialog(_context.GetRepository(), positionDialogOptions);
        }

        public IEnumerable<int> ShowOrganisationUnitSelectorDialog(DialogOptions options = null)
        {
            return _dialogService.ShowOrganisationUnitsPickerDialog(_context.GetRepository(), new PositionDialogOption(options)
            {
                ShowGroups = true
            });
        }

        public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, Guid? parentId = null)
        {
            return _dialogService.ShowObjectsExplorerDialog(canOkFunc, okButtonText, options, parentId);
        }
        
        public IEnumerable<INodeViewModel> ShowDocumentsSelectorDialog(DialogOptions options = null, Guid? parentId = null)
        {
            // The check accepts every selection by returning (true, null). ToList runs the
            // returned sequence at once.
            return _dialogService.ShowObjectsExplorerDialog(x => Task.FromResult(new Tuple<bool, string>(true, null)), Client.Properties.Resources.AttachCommandCaption, options, parentId).ToList();
        }

        public IEnumerable<INodeViewModel> ShowDocumentsSelectorDialog(IEnumerable<int> objectTypeIds, DialogOptions options = null, Guid? parentId = null)
        {
            var objectTypes = _context.GetRepository().GetTypes(objectTypeIds).ToList();
            // Falls back to the default options so that options.InfoMessage below can be read
            // without a null check.
            options = options ?? DialogOptions.DefaultDialogOptions;

            // Each selection is judged by CanAddDocument against the allowed types loaded above.
            return _dialogService.ShowObjectsExplorerDialog(x => CanAddDocument(objectTypes, x, options.InfoMessage), Client.Properties.Resources.AttachCommandCaption, options, parentId).ToList();
        }

        public IEnumerable<IObject> ShowReferenceBookDialog(string referenceBookConfiguration, string serializationId = null, DialogOptions options = null)
        {
            var parsedConfiguration = ReferenceBookConfiguration.Parse(referenceBookConfiguration);
            options = options ?? DialogOptions.DefaultDialogOptions;
            // The view returns a nullable bool. Any result other than true, whether false or null,
            // gives an empty list, and the out value is dropped.
            if (_dialogService.ShowReferenceBookView(_context.GetRepository(), parsedConfiguration, serializationId, options, out IList<IObject> selectedObjects) != true)
            {
                IList<IObject> result = new List<IObject>();
                return result;
            }

            return selectedObjects;
        }

        public IEnumerable<IObject> ShowElementBookDialog(string elementBookConfiguration, string serializationId = null, DialogOptions options = null)
        {
            var parsedConfiguration = Welletec.Pilot.DataClasses.Configuration.ElementBook.ElementBookConfiguration.Parse(elementBookConfiguration);
            options = options ?? DialogOptions.DefaultDialogOptions;
            return _dialogService.ShowElementBookView(_context.GetRepository(), parsedConfiguration.Description, serializationId, options);
        }

        public IEnumerable<INextTaskTreeNode> ShowTasksSelectorDialog(DialogOptions options = null)
        {
            // The filter lets every task node through.
            return _dialogService.ShowTasksExplorerDialog(x => true, options).ToList();
        }

        [Obsolete]
        public void ShowNewTasksDialog(TaskTemplate template, DialogOptions dialogOptions)
        {
            throw new NotSupportedException();
        }

        public void ShowWorkflowDialog(int workflowTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions dialogOptions)
        {
            _dialogService.ShowWorkflowDialog(workflowTypeId, changes, dialogOptions);
        }

        public void ShowTaskDialog(int taskTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions dialogOptions)
        {
            _dialogService.ShowTaskDialog(taskTypeId, changes, dialogOptions);
        }

        public void ShowEditTaskDialog(Guid taskId, bool isReadonly, DialogOptions options = null)
        {
            _dialogService.ShowEditTaskDialog(taskId, isReadonly, options);
        }

        public void ShowEditWorkflowDialog(Guid workflowId, DialogOptions options = null)
        {

            var workflowObject = _context.GetRepository().GetObject(workflowId);
            // A missing object, an object without a type, or a type that is not a workflow type
            // each raise ArgumentException before any view model is built.
            if (workflowObject?.Type == null || !workflowObject.Type.IsWorkflowType())
                throw  new ArgumentException($"Object {workflowId} is not a workflow", nameof(workflowId));

            var vm = new WorkflowDialogViewModel(workflowObject, null, _viewModelContext, null);
                // Uses PureWindowDialogOptions when the caller passes none.
                _dialogService.ShowStandaloneDialog(vm, options ?? DialogOptions.PureWindowDialogOptions);
        }

        public void ShowObjectDialog(Guid parentId, int objectTypeId, IReadOnlyDictionary<Guid, INChange> changes, bool showDocumentPreview)
        {
            var type = _context.GetRepository().GetType(objectTypeId);

            var newAttributes = new Dictionary<string, DValue>();
            var newRelations = new Dictionary<string, DRelation>();

            // All changes are merged into one map. If two changes set the same key, the one
            // enumerated later wins. For example, "Name"=A followed by "Name"=B leaves B.
            // Relations are keyed by their Name in the same way.
            foreach (var change in changes.Values)
            {
                foreach (var attribute in change.New.Attributes)
                    newAttributes[attribute.Key] = attribute.Value;

                foreach (var relation in change.New.Relations)
                    newRelations[relation.Name] = relation;
            }

            _dialogService.ShowCreateObjectDialog(type, parentId, new ReadOnlyDictionary<string, DValue>(newAttributes), new ReadOnlyDictionary<string, DRelation>(newRelations), _viewModelContext, new EmptySelectionService(), showDocumentPreview, null);
        }

        public void ShowEditObjectDialog(Guid id, bool showDocumentPreview)
        {
            var objectsLoader = new ObjectsLoader(_context.GetRepository(), _connectionListener, _dialogService.UiThreadDispatcher);
            // The callback picks the loaded object whose id matches. If none matches,
            // FirstOrDefault passes null to the properties dialog.
            objectsLoader.Load(new[] {id}, objects => _dialogService.ShowObjectPropertiesDialog(objects.FirstOrDefault(x => x.Id == id), showDocumentPreview));
        }

        /// <summary>
        /// This requires the dialog service to also implement IBalloonNotificationService.
        /// Otherwise the cast throws InvalidCastException.
        /// </summary>
        public void ShowBalloon(string title, string message, BalloonIcon icon)
        {
            ((IBalloonNotificationService)_dialogService).ShowBaloon(title, message, icon);
        }

        public void ShowError(string message, string contextName)
        {
            _dialogService.ShowError(message, contextName);
        }

        public void ShowException(Exception exception, string contextName)
        {
            // The dialog service takes the context name first, so the arguments are swapped here.
            _dialogService.ShowException(contextName, exception);
        }

        /// <summary>
        /// hasAllowedObject is true when any selected object's type name matches none of the
        /// allowed types. For example, with allowed types A and B, selecting an object of type C
        /// gives (false, message). An empty selection gives (true, null). An empty type list
        /// rejects any non-empty selection.
        /// </summary>
        private Task<Tuple<bool, string>> CanAddDocument(IList<INType> objectTypes, IEnumerable<IObject> selectedObjects, string customInfoMessage)
        {
            var hasAllowedObject = selectedObjects.Any(obj => objectTypes.All(t => t.Name != obj.Type.Name));
            // The custom message is used when given. Otherwise the resource format lists each
            // allowed type's title on its own line.
            return Task.FromResult(new Tuple<bool, string>(!hasAllowedObject, hasAllowedObject ?
                string.IsNullOrEmpty(customInfoMessage) ?
                    string.Format(Client.Properties.Resources.SelectAllowedObjectWithTypeFormat, string.Concat(objectTypes.Select(t => "\n" + t.Title)))
                    : customInfoMessage
                : null));
        }

        public bool? ShowDialog(object content, DialogOptions options = null)
        {
            return _dialogService.ShowDialog(content, options);
        }

        public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            return _dialogService.ShowOpenDirectoryDialog(description, currentDir, out directory);
        }
    }
}
