/*
 * Lets the dialog service be handed out before the real one exists, because every interface call
 * goes through the DialogService property, which throws until an implementation is assigned. The
 * property is read on each call, so assigning a new implementation redirects later calls at once,
 * and assigning null makes them throw again.
 */
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem.DialogService;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Implementation of IPilotStorageDialogService which forwards all calls to the actual implementation,
    /// assigned after creation.
    /// </summary>
    public class NullablePilotStorageDialogService : IPilotStorageDialogService
    {
        /// <summary>
        /// Null until the setter runs; no constructor sets it.
        /// </summary>
        private IPilotStorageDialogService _dialogService;

        public IPilotStorageDialogService DialogService
        {
            get
            {
                // Fails fast with InvalidOperationException rather than a NullReferenceException,
                // so a call made before wiring names its cause.
                if (_dialogService == null)
                    throw new System.InvalidOperationException("No DialogService assigned");
                return _dialogService;
            }
            // There is no null check, so clearing the value puts the wrapper back into its
            // throwing state.
            set { _dialogService = value; }
        }

        /// <summary>
        /// Each member below passes its arguments through unchanged and adds no logic, so results
        /// and exceptions come from the assigned implementation.
        /// </summary>
        public void OpenFolderInExplorer(string pathToOpen)
        {
            DialogService.OpenFolderInExplorer(pathToOpen);
        }

        public void ShowAndSelectProjectFile(string pathToOpen)
        {
            DialogService.ShowAndSelectProjectFile(pathToOpen);
        }

        public void ShowBaloon(string title, string message, BalloonIconKind icon)
        {
            DialogService.ShowBaloon(title, message, icon);
        }

        /// <summary>
        /// The id sequence is passed on as the same enumerable, so a lazy sequence is enumerated by
        /// the inner service, not here.
        /// </summary>
        public void ShowSharingSettingsDialog(IEnumerable<System.Guid> ids)
        {
            DialogService.ShowSharingSettingsDialog(ids);
        }

        public void ShowPropertiesDialog(IEnumerable<System.Guid> ids)
        {
            DialogService.ShowPropertiesDialog(ids);
        }

        public void ShowChatDialog(IEnumerable<System.Guid> ids)
        {
            DialogService.ShowChatDialog(ids);
        }

        /// <summary>
        /// Both callbacks are handed to the inner service as they are; this wrapper neither
        /// subscribes to them nor invokes them.
        /// </summary>
        public void ShowHistoryDialog(ProjectFile projectFile, System.EventHandler<VersionSaveAsEventArgs> onFileSaveAsSelected, System.EventHandler<VersionSelectedEventArgs> onFileVersionSelected)
        {
            DialogService.ShowHistoryDialog(projectFile, onFileSaveAsSelected, onFileVersionSelected);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> fileNames)
        {
            DialogService.AttachToTaskFromTemplate(template, fileNames);
        }

        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            DialogService.AttachToSimpleTask(type, paths);
        }

        public void AttachToTask(TaskKind kind, IEnumerable<string> paths)
        {
            DialogService.AttachToTask(kind, paths);
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            DialogService.AttachToWorkflow(type, paths);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames)
        {
            DialogService.SelectTemplateAndAttach(folder, filenames);
        }

        /// <summary>
        /// This wrapper never touches the validation token; it only forwards it.
        /// </summary>
        public void ShowUnlockFileDialog(IObject fileObj, string filename, IValidationCompleteToken validationCompleteToken)
        {
            DialogService.ShowUnlockFileDialog(fileObj, filename, validationCompleteToken);
        }

        public void ShowMountedObjectOpenFilesPanel(IOpenedFilesMonitor openedFilesMonitor, string objectName, IValidationCompleteToken validationCompleteToken, bool isUnmountBeforeObjectDelete)
        {
            DialogService.ShowMountedObjectOpenFilesPanel(openedFilesMonitor, objectName, validationCompleteToken, isUnmountBeforeObjectDelete);
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> filesObjects)
        {
            DialogService.CopyLinkToClipboard(filesObjects);
        }

        public void ShowOpenFileWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            DialogService.ShowOpenFileWarning(projectFile, validationCompleteToken);
        }

        public void ShowOutdatedFileCommitWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            DialogService.ShowOutdatedFileCommitWarning(projectFile, validationCompleteToken);
        }

        public void ShowModifiedFileWarning(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            DialogService.ShowModifiedFileWarning(projectItem, validationCompleteToken);
        }

        /// <summary>
        /// Both collections are forwarded as the same instances, not as copies.
        /// </summary>
        public void ShowUnunmountableObjectWarning(IReadOnlyCollection<ProjectItem> unmountableObjects, IReadOnlyCollection<ProjectItem> unmountableDueToCommonSettings)
        {
            DialogService.ShowUnunmountableObjectWarning(unmountableObjects, unmountableDueToCommonSettings);
        }

        public void ShowProjectsExplorer(IEnumerable<string> fileNames)
        {
            DialogService.ShowProjectsExplorer(fileNames);
        }

        public void ShowRecycleBinDialog()
        {
            DialogService.ShowRecycleBinDialog();
        }

        /// <summary>
        /// Like the dialog calls, this setter throws when no implementation is assigned yet, so the
        /// last command cannot be stored before wiring.
        /// </summary>
        public void SetLastPipeCommand(string lastPipeCommand)
        {
            DialogService.SetLastPipeCommand(lastPipeCommand);
        }

        /// <summary>
        /// Also goes through the throwing getter, so calling it before an implementation is
        /// assigned raises InvalidOperationException instead of doing nothing.
        /// </summary>
        public void CloseAllStandaloneWindows()
        {
            DialogService.CloseAllStandaloneWindows();
        }
    }
}
