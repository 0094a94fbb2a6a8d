/*
 * Opens the client's dialogs. Selector dialogs return the chosen items as sequences. Create and
 * edit dialogs return nothing and instead take a type id or object id, often with an
 * IObjectModifier. Most methods accept an optional options object that defaults to null; a caller
 * gets one from NewOptions or NewPositionOptions and fills it through the With… chain. AccentColor
 * and Theme expose the current appearance.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.SDK
{
    public interface IPilotDialogService
    {
        void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds, IPilotDialogOptions options = null);
        IEnumerable<IOrganisationUnit> ShowPositionSelectorDialog(IPilotDialogOptions options = null);
        /// <summary>
        /// Unlike the other selectors, this one requires a position options object and has no
        /// default.
        /// </summary>
        IEnumerable<IOrganisationUnit> ShowPositionSelectorDialogWithOptions(IPositionDialogOptions positionOption);
        IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(IPilotDialogOptions options = null);
        IEnumerable<IDataObject> ShowDocumentsSelectorDialog(IPilotDialogOptions options = null);
        IEnumerable<IDataObject> ShowDocumentsSelectorDialogAndNavigate(Guid parentId, IPilotDialogOptions options = null);
        IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialog(IEnumerable<int> objectTypeIds, IPilotDialogOptions options = null);
        /// <summary>
        /// Combines the type filter with opening the dialog at a given parent.
        /// </summary>
        IEnumerable<IDataObject> ShowDocumentsSelectorByObjectTypeDialogAndNavigate(IEnumerable<int> objectTypeIds, Guid parentId, IPilotDialogOptions options = null);
        IEnumerable<ITaskObject> ShowTasksSelectorDialog(IPilotDialogOptions options = null);
        IEnumerable<IDataObject> ShowTasksSelectorDialog2(IPilotDialogOptions options = null);
        /// <summary>
        /// serializationId and options are both optional and default to null. The configuration is
        /// passed as a string.
        /// </summary>
        IEnumerable<IDataObject> ShowReferenceBookDialog(string referenceBookConfiguration, string serializationId = null, IPilotDialogOptions options = null);
        IEnumerable<IDataObject> ShowElementBookDialog(string elementBookConfiguration, string serializationId = null, IPilotDialogOptions options = null);
        void ShowNewTasksDialog(TaskTemplate template, IPilotDialogOptions options = null);
        /// <summary>
        /// The workflow type is given as an int id, and the modifier is passed in alongside it.
        /// </summary>
        void ShowWorkflowDialog(int workflowTypeId, IObjectModifier modifier, IPilotDialogOptions options = null);
        void ShowBalloon(string title, string message, PilotBalloonIcon icon);
        void ShowTaskDialog(int taskTypeId, IObjectModifier modifier, IPilotDialogOptions options = null);
        /// <summary>
        /// isReadonly chooses between a view-only dialog and an editable one for the same task id.
        /// </summary>
        void ShowEditTaskDialog(Guid taskId, bool isReadonly, IPilotDialogOptions options = null);
        void ShowEditWorkflowDialog(Guid workflowId, IPilotDialogOptions options = null);
        void ShowObjectDialog(Guid parentId, int objectTypeId, IObjectModifier modifier, bool showDocumentPreview);
        void ShowEditObjectDialog(Guid id, bool showDocumentPreview);
        void ShowException(Exception e, string caption);
        void ShowError(string errorMessage, string caption);
        IPilotDialogOptions NewOptions();
        IPositionDialogOptions NewPositionOptions();
        /// <summary>
        /// The result is a three-state bool?, and the chosen path comes back through the out
        /// parameter. C# requires every implementation to assign directory on every return path,
        /// even when no folder was picked.
        /// </summary>
        bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory);
        string AccentColor { get; }
        ThemeNames Theme { get; }
    }
}
