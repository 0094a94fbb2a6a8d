/*
 * User-interface services that storage operations call: opening Explorer, balloons, sharing,
 * properties, chat and history dialogs, task attachment and warnings. Methods that take an
 * IValidationCompleteToken belong to a validation step of a group operation. The token lets the
 * dialog report the outcome through RaiseValidationCompleted as a TaskValidationResult, or as a
 * TaskValidationAction such as AbortTask or SkipItem.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem.DialogService;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IPilotStorageDialogService
    {
        void OpenFolderInExplorer(string pathToOpen);
        void ShowAndSelectProjectFile(string pathToOpen);
        void ShowBaloon(string title, string message, BalloonIconKind icon);
        void ShowSharingSettingsDialog(IEnumerable<Guid> ids);
        void ShowPropertiesDialog(IEnumerable<Guid> ids);
        void ShowChatDialog(IEnumerable<Guid> ids);
        void ShowHistoryDialog(ProjectFile projectFile, EventHandler<VersionSaveAsEventArgs> onFileSaveAsSelected,
            EventHandler<VersionSelectedEventArgs> onFileVersionSelected);

        void AttachToTaskFromTemplate(Template template, IEnumerable<string> fileNames);
        void AttachToSimpleTask(INType type, IEnumerable<string> paths);
        void AttachToTask(TaskKind kind, IEnumerable<string> paths);
        void AttachToWorkflow(INType type, IEnumerable<string> paths);
        void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames);

        void ShowUnlockFileDialog(IObject fileObj, string filename, IValidationCompleteToken validationCompleteToken);

        /// <summary>
        /// Takes the read-only IOpenedFilesMonitor, so the panel can list open file names and
        /// follow OpenedFileNamesChanged without changing the tracked set.
        /// </summary>
        void ShowMountedObjectOpenFilesPanel(IOpenedFilesMonitor openedFilesMonitor, string objectName,
            IValidationCompleteToken validationCompleteToken, bool isUnmountBeforeObjectDelete);
        void CopyLinkToClipboard(IEnumerable<IObject> filesObjects);
        void ShowOpenFileWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken);
        void ShowOutdatedFileCommitWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken);
        void ShowModifiedFileWarning(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken);

        /// <summary>
        /// Receives two separate collections, so items blocked by common settings can be reported
        /// apart from the rest.
        /// </summary>
        void ShowUnunmountableObjectWarning(IReadOnlyCollection<ProjectItem> unmountableObjects,
            IReadOnlyCollection<ProjectItem> unmountableDueToCommonSettings);

        void ShowProjectsExplorer(IEnumerable<string> fileNames);

        void ShowRecycleBinDialog();

        void SetLastPipeCommand(string lastPipeCommand);
        void CloseAllStandaloneWindows();
    }
}
