/*
 * Declares the client's UI services: running work on the UI thread, modal and standalone dialogs,
 * message and error boxes, long-process dialogs that run an action with a cancellation token, file
 * and folder pickers, and dialogs for objects, tasks, workflows and reference books. Code on
 * worker threads reaches the UI through OnUiThread. For example, ObjectDialogViewModel wraps
 * ShowDialog in OnUiThread and reads the result as soon as the call returns. Dialog results are
 * nullable bools, and callers in this document treat anything but true as a refusal. The interface
 * also takes the organisation-unit picker contract it extends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using Welletec.Pilot.UpdateManager.UpdateDialog;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The client's dialogs, message boxes and UI-thread calls, as the client's view models and
    /// services call them (the signature-request picker the signature factory asks for among them).
    /// DialogService implements it.
    /// </summary>
    public partial interface IDialogService : IOrganisationUnitDialogPicker
    {
        /// <summary>
        /// Dispatcher of the UI thread; ObjectDialogViewModel hands it to the preview's host,
        /// annotation and signature objects.
        /// </summary>
        IContextThreadDispatcher UiThreadDispatcher { get; }

        /// <summary>
        /// Runs the action on the UI thread. Callers in this document read a value the action
        /// assigned right after this returns, so they depend on the call waiting for the action.
        /// </summary>
        void OnUiThread(Action action);
        /// <summary>
        /// Queues the action on the UI thread without waiting for it; FullscreenViewModel handles
        /// file-load completion this way.
        /// </summary>
        void OnUiThreadAsync(Action action);
        /// <summary>
        /// Same, at the given dispatcher priority.
        /// </summary>
        void OnUiThreadAsync(Action action, DispatcherPriority priority);

        /// <summary>
        /// Result is true, false or null; callers here go on only on true.
        /// </summary>
        bool? ShowDialog(object content, DialogOptions options = null);
        bool? ShowDialogOnUiThread(object content, DialogOptions options = null);
        /// <summary>
        /// A standalone dialog also takes an action for when it closes.
        /// </summary>
        bool? ShowStandaloneDialog(object content, DialogOptions options = null, Action onCloseAction = null);
        bool ActivateIfExists(Func<Window, bool> condition);
        Window GetStandaloneWindow(Func<Window, bool> condition);
        void CloseAllStandaloneWindows();
        void ShowNotifications(INotificationsManager notificationsManager, bool staysOpen);
        void CloseNotifications(INotificationsManager notificationsManager);

        void ShowInfo(string title, string message);
        /// <summary>
        /// processName and additionalContent default to null, so a message alone is enough.
        /// </summary>
        void ShowError(string message, string processName = null, object additionalContent = null);
        void ShowWarning(string message, string processName = null, object additionalContent = null);
        void ShowStandaloneWarning(string message, string contextName, object additionalContent, Action onClose);
        void ShowServerError(string message);
        void ShowUnacceptedError(IChangeObjectExceptionInfo exceptionInfo, IContextWrapper wrapper);
        void ShowException(string processName, Exception exception);
        void ShowException(Exception exception);
        void ShowBaloon(string title, string message, BalloonIcon icon);
        void ShowUpdateDialog(UpdateDialogViewModel viewModel);
        bool? AskDeleteConfirmation(string message);
        bool? ShowActionConfirmationDialog(string title, string message);
        bool? ShowActionConfirmationDialogWithCancel(string title, string message, string yesButtonCaption, string noButtonCaption, string cancelButtonCaption);
        /// <summary>
        /// Runs the action with a token that the dialog can cancel when cancelationEnabled is true;
        /// continueWithAction defaults to null.
        /// </summary>
        void ShowLongProcessDialog(string processInfo, string processName, string solution, Action<CancellationToken> action, Action continueWithAction = null, bool cancelationEnabled = true);
        /// <summary>
        /// Same, for an action that returns a Task.
        /// </summary>
        void ShowLongProcessDialog(string processInfo, string processName, string solution, Func<CancellationToken, Task> action, Action continueWithAction = null, bool cancelationEnabled = true);
        /// <summary>
        /// ValidateIsSubmitAllowed reads the action's result right after this returns, so it relies
        /// on the action having run by then.
        /// </summary>
        void ShowLongProcessDialogSync(string processInfo, string processName, string solution, Action<CancellationToken> action, Action continueWithAction = null, bool cancelationEnabled = true);

        /// <summary>
        /// The chosen directory comes back through the out parameter.
        /// </summary>
        bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory);
        /// <summary>
        /// OpenFile reads filePaths only when the result is true, and with mutiselect false it
        /// takes the first entry.
        /// </summary>
        bool? ShowOpenFileDialog(string title, string filter, bool mutiselect, string initialDirectory, out List<string> filePaths);
        List<string> ShowSelectSourceFileDialog(Welletec.Pilot.VirtualFileSystem.IPilotStorage storage, string title, bool allowMultiselect, string settingsSerializationId, string initialDirectory, string filter = null, bool virtualDriveOnly = true);
        string ShowSelectSourceFolderDialog(Welletec.Pilot.VirtualFileSystem.IPilotStorage storage, string title, string settingsSerializationId, string initialDirectory = null);
        bool? ShowSaveFileDialog(string fileName, string directory, out string filePath, string filter, string title);
        void ShowAndSelectProjectFile(string pathToOpen);
        void OpenFolderInExplorer(string pathToOpen);
        void ShowProjectsExplorer(IEnumerable<string> fileNames);
        void SetLastPipeCommand(string lastPipeCommand);
        void ShowAboutDialog(LicenseExternalData licenseDataEx, DialogShowMode mode);
        void ShowHelp();
        void ShowClientOptionsDialog(IClientSettingsService clientSettingsService, IClientConnectionInfoProvider clientConnectionInfo);
        void ShowCommonSettingsDialog(IContextWrapper context, IExtensionsService extensionsService);
        void ShowExtensionsExplorer();

        void ShowCacheManagementDialog();
        void ShowDocumentTemplatesManager();
        void ShowOptionsDialog(IClientConnectionInfoProvider clientConnectionInfo);
        void ShowUserProfileWindow(UserProfile.UserProfileViewModel viewModel);

        void ShowObjectPropertiesDialog(IObject obj, bool showDocumentPreview);
        void ShowObjectPropertiesDialog(IObject obj, ISelectNode nodeSelector, bool showDocumentPreview);
        void ShowCreateSmartFolderDialog(Guid parentId, IContextWrapper context, ISelectNode nodeSelector);
        IEnumerable<int> ShowOrganisationUnitsPickerDialog(IProjectionsRepository repository, Welletec.Pilot.VisualElements.Dialogs.PositionDialogOption positionOptions);
        /// <summary>
        /// The overloads take either a caption or a canOkFunc that judges the selected objects
        /// asynchronously and returns a flag with a text.
        /// </summary>
        IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(string caption, string okButtonText, Guid? parentId = null);
        IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, Guid? parentId = null);
        IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, bool returnSourceObjectsForShortcuts, Guid? parentId = null);
        /// <summary>
        /// Here canOkFunc judges the selection synchronously and returns only a flag.
        /// </summary>
        IEnumerable<INextTaskTreeNode> ShowTasksExplorerDialog(Func<IEnumerable<IObject>, bool> canOkFunc, DialogOptions options);
        void ShowRecycleBinDialog();
        void ShowUserDetailsDialog(int personId);
        void ShowSaveDocumentDialog(IReadOnlyList<IDocumentObject> documents, Welletec.Pilot.Client.Common.IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager);
        /// <summary>
        /// Directory, quality and image type come back through out parameters.
        /// </summary>
        bool? ShowSaveAsImageDialog(Dialogs.SaveFileDialog.SaveAsImageDialogViewModel viewModel, out string directoryPath, out string quality, out string imageType);
        bool? ShowSaveProjectDialog(Dialogs.SaveProjectDialog.SaveProjectDialogViewModel viewModel);
        void ShowAutoimportView(Welletec.Pilot.DataModifier.DocumentInfo document, Action<bool> completedCallback);
        void ShowWorkflowDialog(int workflowTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions options = null);
        void ShowTaskDialog(int taskTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions options = null);
        void ShowEditTaskDialog(Guid taskId, bool isReadonly, DialogOptions options = null);
        /// <summary>
        /// The checked objects come back through checkedNodes.
        /// </summary>
        bool? ShowReferenceBookView(IProjectionsRepository repository, ReferenceBookConfiguration config, string serializationId, DialogOptions options, out IList<IObject> checkedNodes);
        IList<IObject> ShowElementBookView(IProjectionsRepository repository, ElementBookDescription config, string serializationId, DialogOptions options);
    }
}
