/*
 * Opens the client's dialogs. It covers selectors that return chosen positions, units, documents,
 * reference-book objects and tasks, creation and editing dialogs for workflows, tasks and objects,
 * and error, folder and tray balloon display. Most methods take an optional DialogOptions that
 * defaults to null. Position and unit selectors return integer identifiers, while document
 * selectors return node view models and can be narrowed by object type identifiers and a parent
 * identifier. ShowNewTasksDialog is marked Obsolete.
 */
namespace Welletec.Pilot.Client.Services
{
    using System;
    using System.Collections.Generic;
    using DataClasses;
    using Welletec.Pilot.Client.TasksNext.TaskNode;
    using INextTaskTreeNode = global::Welletec.Pilot.ClientCore.INextTaskTreeNode;
    using global::Welletec.Pilot.SDK.TaskTemplates;
    using Hardcodet.Wpf.TaskbarNotification;
    using VisualElements.Controls;
    using VisualElements.Dialogs;
    using Welletec.Pilot.Controls.Dialogs.DialogService;

    public interface IClientDialogsService
    {
        void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds, DialogOptions options = null);

        /// <summary>
        /// Выбор должностей сотрудников
        /// </summary>
        IEnumerable<int> ShowPositionSelectorDialog(DialogOptions options = null);

        /// <summary>
        /// Выбор должностей сотрудников
        /// </summary>
        /// <param name="positionOption">Дополнительные параметры отображения дерева.</param>
        /// <returns>Идентификаторы выбранных должностей.</returns>
        IEnumerable<int> ShowPositionSelectorDialogWithOptions(PositionDialogOption positionOption);

        /// <summary>
        /// Выбор подразделений
        /// </summary>
        IEnumerable<int> ShowOrganisationUnitSelectorDialog(DialogOptions options = null);

        IEnumerable<INodeViewModel> ShowDocumentsSelectorDialog(DialogOptions options = null, Guid? parentId = null);

        /// <summary>
        /// This overload restricts the selection to the given object type identifiers, and parentId
        /// defaults to null in both overloads.
        /// </summary>
        IEnumerable<INodeViewModel> ShowDocumentsSelectorDialog(IEnumerable<int> objectTypeIds, DialogOptions options = null, Guid? parentId = null);

        /// <summary>
        /// Takes a configuration string and an optional serialization identifier and returns the
        /// chosen repository objects; ShowElementBookDialog has the same shape.
        /// </summary>
        IEnumerable<global::Welletec.Pilot.ProjectionsRepository.IObject> ShowReferenceBookDialog(string referenceBookConfiguration, string serializationId = null, DialogOptions options = null );
        IEnumerable<global::Welletec.Pilot.ProjectionsRepository.IObject> ShowElementBookDialog(string elementBookConfiguration, string serializationId = null, DialogOptions options = null);

        IEnumerable<INextTaskTreeNode> ShowTasksSelectorDialog(DialogOptions options = null);

        [Obsolete]
        void ShowNewTasksDialog(TaskTemplate template, DialogOptions dialogOptions);

        /// <summary>
        /// The workflow, task and object creation dialogs receive pending changes keyed by Guid,
        /// and ShowObjectDialog also needs a parent identifier and a preview flag.
        /// </summary>
        void ShowWorkflowDialog(int workflowTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions dialogOptions = null);

        void ShowTaskDialog(int taskTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions dialogOptions = null);

        void ShowObjectDialog(Guid parentId, int objectTypeId, IReadOnlyDictionary<Guid, INChange> changes, bool showDocumentPreview);

        void ShowEditTaskDialog(Guid taskId, bool isReadonly, DialogOptions options = null);
        void ShowEditWorkflowDialog(Guid workflowId, DialogOptions options = null);
        void ShowEditObjectDialog(Guid id, bool showDocumentPreview);
        void ShowException(Exception exception, string contextName);
        void ShowError(string message, string contextName);
        /// <summary>
        /// Returns a nullable bool and passes the chosen directory out, starting from currentDir.
        /// </summary>
        bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory);

        /// <summary>
        /// BalloonIcon comes from the Hardcodet TaskbarNotification library, so the message appears
        /// as a tray balloon.
        /// </summary>
        void ShowBalloon(string title, string message, BalloonIcon icon);
    }
}
