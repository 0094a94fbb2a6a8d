/*
 * Adapts the plugin-facing dialog interface to the client's internal dialogs service. Each call
 * converts the plugin's options into internal dialog options and forwards the call to the service.
 * It then wraps what comes back into plugin data objects with DataObjects.Create, looking
 * organisation units up in the context's repository by the ids the selectors return. Only options
 * built by NewOptions and NewPositionOptions have their settings reach the dialog; any other
 * implementation, or null, falls back to defaults. Modifier-based dialogs unwrap the modifier and
 * hand its accumulated changes to the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VisualElements.Dialogs;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using WindowStyle = Welletec.Pilot.Controls.Dialogs.DialogService.WindowStyle;
using Hardcodet.Wpf.TaskbarNotification;

namespace Welletec.Pilot.Client.Extensions
{
    public class PilotDialogService: IPilotDialogService
    {
        /// <summary>
        /// Supplies the repository used to resolve the organisation unit ids that the selectors
        /// return.
        /// </summary>
        private readonly IContext _context;
        private readonly IClientDialogsService _clientDialogsService;
        private readonly IApplicationSettings _applicationSettings;

        /// <summary>
        /// All three dependencies are required; a null throws ArgumentNullException naming the
        /// parameter.
        /// </summary>
        public PilotDialogService(IContext context,
            IClientDialogsService clientDialogsService,
            IApplicationSettings applicationSettings)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _clientDialogsService = clientDialogsService ?? throw new ArgumentNullException(nameof(clientDialogsService));
            _applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }
        public void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds, IPilotDialogOptions options = null)
        {
            _clientDialogsService.ShowSharingSettingsDialog(objectIds, ToDialogOptions(options));
        }

        /// <summary>
        /// The result is materialised with ToList, so the repository is queried once per selected
        /// id during this call rather than on later enumeration.
        /// </summary>
        public IEnumerable<IOrganisationUnit> ShowPositionSelectorDialog(IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowPositionSelectorDialog(ToDialogOptions(options));
            var repository = _context.GetRepository();
            return result.Select(x => DataObjects.Create(repository.GetOrganisationUnit(x))).ToList();
        }

        /// <summary>
        /// Same lookup as ShowPositionSelectorDialog, but the position options go through their own
        /// conversion so that department, position and group checking settings reach the dialog.
        /// </summary>
        public IEnumerable<IOrganisationUnit> ShowPositionSelectorDialogWithOptions(IPositionDialogOptions positionOption)
        {
            var result = _clientDialogsService.ShowPositionSelectorDialogWithOptions(ToPositionDialogOptions(positionOption));
            var repository = _context.GetRepository();
            return result.Select(x => DataObjects.Create(repository.GetOrganisationUnit(x))).ToList();
        }

        /// <summary>
        /// Показывает диалог выбора организационной единицы
        /// </summary>
        /// <param name="options">Параметры диалога</param>
        /// <returns>Выбранный список организационных единиц</returns>
        public IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowOrganisationUnitSelectorDialog(ToDialogOptions(options));
            var repository = _context.GetRepository();
            return result.Select(x => DataObjects.Create(repository.GetOrganisationUnit(x))).ToList();
        }

        /// <summary>
        /// OfType keeps only node view models; any other item the dialog returns is dropped
        /// silently instead of causing a cast failure.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorDialog(IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowDocumentsSelectorDialog(ToDialogOptions(options));
            return result.OfType<Controls.ObjectNodeViewModel>().Select(x => DataObjects.Create(x.StorageItem)).ToList();
        }

        /// <summary>
        /// Same selection and filtering as above, with the dialog opened at parentId.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorDialogAndNavigate(Guid parentId, IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowDocumentsSelectorDialog(ToDialogOptions(options), parentId);
            return result.OfType<Controls.ObjectNodeViewModel>().Select(x => DataObjects.Create(x.StorageItem)).ToList();
        }

        /// <summary>
        /// Limits selectable objects to the given type ids. The result is filtered by
        /// IStorageItemModel rather than by the node view model type used by the unfiltered
        /// selectors.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialog(IEnumerable<int> objectTypeIds, IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowDocumentsSelectorDialog((objectTypeIds),
                    ToDialogOptions(options));
            return result.OfType<IStorageItemModel>().Select(x => DataObjects.Create(x.StorageItem)).ToList();
        }

        /// <summary>
        /// Type-limited selection as above, with the dialog opened at parentId.
        /// </summary>
        public IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialogAndNavigate(IEnumerable<int> objectTypeIds, Guid parentId, IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowDocumentsSelectorDialog((objectTypeIds),
                    ToDialogOptions(options), parentId);
                return result.OfType<IStorageItemModel>().Select(x => DataObjects.Create(x.StorageItem)).ToList();
        }

        [Obsolete]
        public IEnumerable<ITaskObject> ShowTasksSelectorDialog(IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowTasksSelectorDialog(ToDialogOptions(options));
            return result.Select(x => DataObjects.Create(x.StorageItem).ToTaskObject()).ToList();
        }

        public IEnumerable<IDataObject> ShowTasksSelectorDialog2(IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowTasksSelectorDialog(ToDialogOptions(options));
            return result.Select(x => DataObjects.Create(x.StorageItem)).ToList();
        }

        public IEnumerable<IDataObject> ShowElementBookDialog(string elementBookConfiguration,
            string serializationId = null, 
            IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowElementBookDialog(elementBookConfiguration, serializationId, ToDialogOptions(options));
            // A null result from the service is passed on as null rather than as an empty list, so
            // callers must check for it.
            return result?.Select(x => DataObjects.Create(x)).ToList();
        }

        public IEnumerable<IDataObject> ShowReferenceBookDialog(string referenceBookConfiguration, string serializationId = null, IPilotDialogOptions options = null)
        {
            var result = _clientDialogsService.ShowReferenceBookDialog(referenceBookConfiguration, serializationId, ToDialogOptions(options));
            return result.Select(x => DataObjects.Create(x)).ToList();
        }

        [Obsolete]
        public void ShowNewTasksDialog(Welletec.Pilot.SDK.TaskTemplates.TaskTemplate template, IPilotDialogOptions options = null)
        {
            _clientDialogsService.ShowNewTasksDialog(template, ToDialogOptions(options));
        }

        public void ShowWorkflowDialog(int workflowTypeId, IObjectModifier modifier, IPilotDialogOptions options = null)
        {
            // The modifier must be an ObjectModifier whose source is a PluginObjectModifier; any
            // other implementation throws InvalidCastException here, before a dialog opens.
            var changes = (PluginObjectModifier)((ObjectModifier)modifier).SourceObjectModifier;
            // Null options are forwarded as null, instead of being turned into
            // DialogOptions.DefaultDialogOptions as the selector methods do.
            _clientDialogsService.ShowWorkflowDialog(workflowTypeId, changes.Changes, options is null ? null : ToDialogOptions(options));
        }

        public void ShowTaskDialog(int taskTypeId, IObjectModifier modifier, IPilotDialogOptions options = null)
        {
            // Same unwrapping and null-options handling as ShowWorkflowDialog.
            var changes = (PluginObjectModifier)((ObjectModifier)modifier).SourceObjectModifier;
            _clientDialogsService.ShowTaskDialog(taskTypeId, changes.Changes, options is null ? null : ToDialogOptions(options));
        }

        public void ShowEditTaskDialog(Guid taskId, bool isReadonly, IPilotDialogOptions options = null)
        {
            _clientDialogsService.ShowEditTaskDialog(taskId, isReadonly, options is null ? null : ToDialogOptions(options));
        }

        public void ShowEditWorkflowDialog(Guid workflowId, IPilotDialogOptions options = null)
        {
            _clientDialogsService.ShowEditWorkflowDialog(workflowId, options is null ? null : ToDialogOptions(options));
        }

        public void ShowObjectDialog(Guid parentId, int objectTypeId, IObjectModifier modifier, bool showDocumentPreview)
        {
            // Same cast requirement as the workflow dialog; object dialogs take no options.
            var changes = (PluginObjectModifier)((ObjectModifier)modifier).SourceObjectModifier;
            _clientDialogsService.ShowObjectDialog(parentId, objectTypeId, changes.Changes, showDocumentPreview);
        }

        public void ShowEditObjectDialog(Guid id, bool showDocumentPreview)
        {
            _clientDialogsService.ShowEditObjectDialog(id, showDocumentPreview);
        }

        public void ShowException(Exception e, string caption)
        {
            _clientDialogsService.ShowException(e, caption);
        }

        public void ShowError(string errorMessage, string caption)
        {
            _clientDialogsService.ShowError(errorMessage, caption);
        }

        public void ShowBalloon(string title, string message, PilotBalloonIcon icon)
        { 
            // Maps by enum member name. A PilotBalloonIcon member named Warning becomes
            // BalloonIcon.Warning, and any name that BalloonIcon lacks falls back to None instead
            // of throwing.
            var balloonIcon = Enum.TryParse(icon.ToString(), out BalloonIcon balloon) ? balloon : BalloonIcon.None;
            _clientDialogsService.ShowBalloon(title, message, balloonIcon);
        }

        /// <summary>
        /// Returns the concrete type that ToDialogOptions recognises, so plugins must obtain
        /// options here for their settings to take effect.
        /// </summary>
        public IPilotDialogOptions NewOptions()
        {
            return new PilotDialogOptions();
        }

        public IPositionDialogOptions NewPositionOptions()
        {
            return new PilotPositionDialogOptions();
        }

        /// <summary>
        /// Only PilotDialogOptions instances are honoured; null or other implementations return
        /// DialogOptions.DefaultDialogOptions. The second argument is fixed to true and the window
        /// style to Pilot whatever the source says, and null CheckedNodes becomes an empty list.
        /// </summary>
        private static DialogOptions ToDialogOptions(IPilotDialogOptions source)
        {
            var pilotOptions = source as PilotDialogOptions;
            if (pilotOptions is null)
            {
                return DialogOptions.DefaultDialogOptions;
            }

            return new DialogOptions(pilotOptions.Caption, true, WindowStyle.Pilot, pilotOptions.ParentWindow,
                    pilotOptions.OkButtonCaption, pilotOptions.AllowMultiSelect, pilotOptions.AllowChecking)
                { CheckedNodes = pilotOptions.CheckedNodes ?? new List<object>(), InfoMessage = pilotOptions.InfoMessage };
        }

        /// <summary>
        /// Mirrors ToDialogOptions for position options. AllowGroupChecking maps to ShowGroups, and
        /// CheckedOrgUnits is passed as is, including null, unlike CheckedNodes above.
        /// </summary>
        private static PositionDialogOption ToPositionDialogOptions(IPositionDialogOptions source)
        {
            if (source is PilotPositionDialogOptions pilotOptions)
            {
                return new PositionDialogOption(pilotOptions.Caption, true, WindowStyle.Pilot, pilotOptions.ParentWindow,
                        pilotOptions.OkButtonCaption, pilotOptions.AllowMultiSelect, pilotOptions.AllowChecking)
                    {
                        AllowDepartmentChecking = pilotOptions.AllowDepartmentChecking, AllowPositionsChecking = pilotOptions.AllowPositionChecking, ShowGroups = pilotOptions.AllowGroupChecking,
                        CheckedOrgUnits = pilotOptions.CheckedOrgUnits
                    };
            }
            return PositionDialogOption.DefaultPositionDialogOption;
        }

        public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            // Returns the dialog's nullable result and sets directory through the out parameter,
            // both taken from the service.
            return _clientDialogsService.ShowOpenDirectoryDialog(description, currentDir, out directory);
        }

        /// <summary>
        /// Reads the current theme accent colour on each access and returns its string form.
        /// </summary>
        public string AccentColor => Welletec.Pilot.Theme.AccentColor.Value.ToString();
        public ThemeNames Theme => _applicationSettings.Theme;


        public void Dispose()
        {
            
        }
    }
}
