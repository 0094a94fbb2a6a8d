/*
 * Wraps an IPilotDialogService so callers reach the same dialog, selector, message and theme
 * members through a separate host object. Each member forwards its arguments to the wrapped
 * service, including null optional options, and returns that service's result as is. The host adds
 * no checks, caching or threading of its own. The wrapped service is fixed at construction and
 * cannot be null afterwards, and Dispose is empty, so disposing the host leaves that service
 * untouched.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System;
    using System.Collections.Generic;
    using SDK;
    using Themes;

    public class DialogServiceHost : IPilotDialogService, IDisposable
    {
        /// <summary>
        /// The single target for every call below; it is assigned only in the constructor.
        /// </summary>
        private readonly IPilotDialogService _pilotDialogService;

        public DialogServiceHost(IPilotDialogService pilotDialogService)
        {
            // Checked up front, so a missing service fails at construction rather than at the
            // first dialog call.
            if (pilotDialogService == null)
            {
                throw new ArgumentNullException(nameof(pilotDialogService));
            }
            _pilotDialogService = pilotDialogService;
        }

        /// <summary>
        /// When options is omitted, the default null is passed on as is; the host does not
        /// substitute an object from NewOptions.
        /// </summary>
        public void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowSharingSettingsDialog(objectIds, options);
        }

        public IEnumerable<IOrganisationUnit> ShowPositionSelectorDialog(IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowPositionSelectorDialog(options);
        }

        /// <summary>
        /// Unlike the other selectors, this one takes IPositionDialogOptions with no default, so a
        /// caller must pass one; NewPositionOptions below obtains such an object from the wrapped
        /// service.
        /// </summary>
        public IEnumerable<IOrganisationUnit> ShowPositionSelectorDialogWithOptions(IPositionDialogOptions positionOption)
        {
            return _pilotDialogService.ShowPositionSelectorDialogWithOptions(positionOption);
        }

        public IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowOrganisationUnitSelectorDialog(options);
        }

        public IEnumerable<IDataObject> ShowDocumentsSelectorDialog(IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorDialog(options);
        }

        /// <summary>
        /// parentId is forwarded alongside options, and the host does not check that it refers to
        /// an existing object.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorDialogAndNavigate(Guid parentId, IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorDialogAndNavigate(parentId, options);
        }

        /// <summary>
        /// objectTypeIds is passed through as the same enumerable, so only the wrapped service
        /// enumerates its contents, if it does at all.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialog(IEnumerable<int> objectTypeIds, IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorByObjectTypeDialog(objectTypeIds, options);
        }

        public IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialogAndNavigate(IEnumerable<int> objectTypeIds, Guid parentId, IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorByObjectTypeDialogAndNavigate(objectTypeIds, parentId, options);
        }

        /// <summary>
        /// Marked Obsolete, so calls to it compile with a warning, but it still forwards like every
        /// other member here; ShowTasksSelectorDialog2 returns IDataObject items instead of
        /// ITaskObject.
        /// </summary>
        [Obsolete]
        public IEnumerable<ITaskObject> ShowTasksSelectorDialog(IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowTasksSelectorDialog(options);
        }

        public IEnumerable<IDataObject> ShowTasksSelectorDialog2(IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowTasksSelectorDialog2(options);
        }

        /// <summary>
        /// serializationId and options both default to null and are passed on unchanged, together
        /// with the configuration string.
        /// </summary>
        public IEnumerable<IDataObject> ShowReferenceBookDialog(string referenceBookConfiguration, string serializationId = null, IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowReferenceBookDialog(referenceBookConfiguration, serializationId, options);
        }

        public IEnumerable<IDataObject> ShowElementBookDialog(string elementBookConfiguration, string serializationId = null, IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowElementBookDialog(elementBookConfiguration, serializationId, options);
        }

        [Obsolete]
        public void ShowNewTasksDialog(SDK.TaskTemplates.TaskTemplate template, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowNewTasksDialog(template, options);
        }

        /// <summary>
        /// The modifier is handed to the wrapped service as given; the host neither inspects nor
        /// applies it.
        /// </summary>
        public void ShowWorkflowDialog(int workflowTypeId, IObjectModifier modifier, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowWorkflowDialog(workflowTypeId, modifier, options);
        }

        public void ShowTaskDialog(int taskTypeId, IObjectModifier modifier, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowTaskDialog(taskTypeId, modifier, options);
        }

        public void ShowEditTaskDialog(Guid taskId, bool isReadonly, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowEditTaskDialog(taskId, isReadonly, options);
        }

        public void ShowEditWorkflowDialog(Guid workflowId, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowEditWorkflowDialog(workflowId, options);
        }

        public void ShowObjectDialog(Guid parentId, int objectTypeId, IObjectModifier modifier, bool showDocumentPreview)
        {
            _pilotDialogService.ShowObjectDialog(parentId, objectTypeId, modifier, showDocumentPreview);
        }

        public void ShowEditObjectDialog(Guid id, bool showDocumentPreview)
        {
            _pilotDialogService.ShowEditObjectDialog(id, showDocumentPreview);
        }

        public void ShowException(Exception e, string caption)
        {
            _pilotDialogService.ShowException(e, caption);
        }

        public void ShowError(string errorMessage, string caption)
        {
            _pilotDialogService.ShowError(errorMessage, caption);
        }

        public void ShowBalloon(string title, string message, PilotBalloonIcon icon)
        {
            _pilotDialogService.ShowBalloon(title, message, icon);
        }

        /// <summary>
        /// Returns whatever options object the wrapped service creates, so options passed back into
        /// this host's dialogs come from that same service.
        /// </summary>
        public IPilotDialogOptions NewOptions()
        {
            return _pilotDialogService.NewOptions();
        }

        public IPositionDialogOptions NewPositionOptions()
        {
            return _pilotDialogService.NewPositionOptions();
        }

        /// <summary>
        /// The nullable result and the out directory come straight from the wrapped service; the
        /// host gives no meaning of its own to a null or false result.
        /// </summary>
        public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            return _pilotDialogService.ShowOpenDirectoryDialog(description, currentDir, out directory);
        }

        /// <summary>
        /// Both theme properties are read from the wrapped service on every access instead of being
        /// cached.
        /// </summary>
        public string AccentColor => _pilotDialogService.AccentColor;

        public ThemeNames Theme => _pilotDialogService.Theme;

        /// <summary>
        /// Empty, so disposing the host neither disposes nor detaches the wrapped service.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
