/*
 * Relays dialog, balloon and theme requests from plugins in other domains to the wrapped
 * IPilotDialogService, and is exported through MEF under that interface. Almost every method
 * forwards its arguments unchanged, optional options included. Two calls instead go through static
 * PilotDialogServiceExtensions helpers, with the wrapped service as the first argument. Selector
 * and option-factory results are returned exactly as the wrapped service gives them, and the theme
 * values are read from the wrapped service on every access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IPilotDialogService))]
    public class PilotDialogService : MarshalByRefObject, IPilotDialogService, IDisposable
    {
        private readonly IPilotDialogService _pilotDialogService;

        public PilotDialogService(IPilotDialogService pilotDialogService)
        {
            // Null is rejected here, so every forwarding call below can rely on the field.
            _pilotDialogService = pilotDialogService ?? throw new ArgumentNullException("pilotDialogService");
        }

        /// <summary>
        /// When options is omitted, the wrapped service receives null; a fresh options object can
        /// be obtained from NewOptions first.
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
        /// Takes the position-specific options type, which NewPositionOptions supplies, instead of
        /// the general options.
        /// </summary>
        public IEnumerable<IOrganisationUnit> ShowPositionSelectorDialogWithOptions(IPositionDialogOptions positionOption)
        {
            return _pilotDialogService.ShowPositionSelectorDialogWithOptions(positionOption);
        }

        /// <summary>
        /// Routed through the extension helper rather than a member call; the helper receives the
        /// wrapped service, not this wrapper.
        /// </summary>
        public IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(IPilotDialogOptions options = null)
        {
            return PilotDialogServiceExtensions.ShowOrganisationUnitSelectorDialog(_pilotDialogService, options);
        }

        public IEnumerable<IDataObject> ShowDocumentsSelectorDialog(IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorDialog(options);
        }

        /// <summary>
        /// The AndNavigate variants add a parentId, which is passed on along with the other
        /// arguments in the same order.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorDialogAndNavigate(Guid parentId, IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorDialogAndNavigate(parentId, options);
        }

        public IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialog(IEnumerable<int> objectTypeIds, 
            IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorByObjectTypeDialog(objectTypeIds, options);
        }

        public IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialogAndNavigate(IEnumerable<int> objectTypeIds, Guid parentId, 
            IPilotDialogOptions options = null)
        {
            return _pilotDialogService.ShowDocumentsSelectorByObjectTypeDialogAndNavigate(objectTypeIds, parentId, options);
        }

        /// <summary>
        /// This variant yields ITaskObject items, while ShowTasksSelectorDialog2 below yields
        /// IDataObject items.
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
        /// Both book dialogs pass the configuration string and the optional serializationId through
        /// untouched; this class never parses them.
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
        public void ShowNewTasksDialog(TaskTemplate template, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowNewTasksDialog(template, options);
        }

        /// <summary>
        /// The caller's modifier is passed on as it is, and ShowTaskDialog and ShowObjectDialog
        /// below do the same.
        /// </summary>
        public void ShowWorkflowDialog(int workflowTypeId, IObjectModifier modifier, IPilotDialogOptions options = null)
        {
            _pilotDialogService.ShowWorkflowDialog(workflowTypeId, modifier, options);
        }

        public void ShowBalloon(string title, string message, PilotBalloonIcon icon)
        {
            _pilotDialogService.ShowBalloon(title, message, icon);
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
            // Like ShowOrganisationUnitSelectorDialog, this goes through the static extension
            // helper with the wrapped service as its target.
            PilotDialogServiceExtensions.ShowEditWorkflowDialog(_pilotDialogService, workflowId, options);
        }

        public void ShowObjectDialog(Guid parentId, int objectTypeId, IObjectModifier modifier, bool showDocumentPreview)
        {
            _pilotDialogService.ShowObjectDialog(parentId, objectTypeId, modifier, showDocumentPreview);
        }

        public void ShowEditObjectDialog(Guid id, bool showDocumentPreview)
        {
            _pilotDialogService.ShowEditObjectDialog(id, showDocumentPreview);
        }

        /// <summary>
        /// An exception that crosses a domain boundary is passed by value, so e has to be
        /// serializable to reach this wrapper from another domain.
        /// </summary>
        public void ShowException(Exception e, string caption)
        {
            _pilotDialogService.ShowException(e, caption);
        }

        public void ShowError(string errorMessage, string caption)
        {
            _pilotDialogService.ShowError(errorMessage, caption);
        }

        public IPilotDialogOptions NewOptions()
        {
            return _pilotDialogService.NewOptions();
        }

        public IPositionDialogOptions NewPositionOptions()
        {
            return _pilotDialogService.NewPositionOptions();
        }

        /// <summary>
        /// Returns the wrapped dialog's nullable result, and directory is assigned by the wrapped
        /// call through the shared out parameter.
        /// </summary>
        public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            return _pilotDialogService.ShowOpenDirectoryDialog(description, currentDir, out directory);
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Both properties read the wrapped service on each get, so a change there shows on the
        /// next read.
        /// </summary>
        public string AccentColor => _pilotDialogService.AccentColor; 

        public ThemeNames Theme => _pilotDialogService.Theme;

        /// <summary>
        /// Leaves the wrapped service undisposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
