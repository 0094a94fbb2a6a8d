/*
 * Answers the virtual drive's requests to show windows by printing a line prefixed "Drive: " to
 * standard output. Requests for features this client lacks print a "not available" line listing
 * the affected ids, names or paths. Validation prompts (locked, open, modified or outdated files,
 * and objects with open files) print the reason and at once raise SkipItem on the token. The
 * operation is then answered without waiting for a person, and the item is left as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.DialogService;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The drive's dialogs in the Linux client. It has no object cards, chats, history or task
    // dialogs and no explorer of its own: what the drive asks to show is written to the output,
    // and a question to the person (unlock, open or modified file, outdated commit) is answered by
    // leaving the item as it is.
    public class LinuxPilotStorageDialogService : IPilotStorageDialogService
    {
        private string _lastPipeCommand;

        public void OpenFolderInExplorer(string pathToOpen) => Print($"Folder: {pathToOpen}");
        public void ShowAndSelectProjectFile(string pathToOpen) => Print($"File: {pathToOpen}");
        /// <summary>
        /// The icon is printed by its enum name, ahead of the title and message, each part
        /// separated by ": ".
        /// </summary>
        public void ShowBaloon(string title, string message, BalloonIconKind icon) => Print($"{icon}: {title}: {message}");
        public void ShowSharingSettingsDialog(IEnumerable<Guid> ids) => NotAvailable("Sharing settings", ids);
        public void ShowPropertiesDialog(IEnumerable<Guid> ids) => NotAvailable("Properties", ids);
        public void ShowChatDialog(IEnumerable<Guid> ids) => NotAvailable("Chat", ids);

        /// <summary>
        /// The history request is reported by the id of the file's storage item. projectFile and
        /// its StorageItem must therefore be non-null, or this throws.
        /// </summary>
        public void ShowHistoryDialog(ProjectFile projectFile, EventHandler<VersionSaveAsEventArgs> onFileSaveAsSelected,
            EventHandler<VersionSelectedEventArgs> onFileVersionSelected) => NotAvailable("History", new[] { projectFile.StorageItem.Id });

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> fileNames) => NotAvailable("Tasks", fileNames);
        public void AttachToSimpleTask(INType type, IEnumerable<string> paths) => NotAvailable("Tasks", paths);
        public void AttachToTask(TaskKind kind, IEnumerable<string> paths) => NotAvailable("Tasks", paths);
        public void AttachToWorkflow(INType type, IEnumerable<string> paths) => NotAvailable("Workflows", paths);
        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames) => NotAvailable("Task templates", filenames);

        public void ShowUnlockFileDialog(IObject fileObj, string filename, IValidationCompleteToken validationCompleteToken)
        {
            Print($"{filename} is locked; it is left locked");
            // The token is completed immediately with SkipItem, so the file stays locked and the
            // validation is not left waiting.
            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
        }

        public void ShowMountedObjectOpenFilesPanel(IOpenedFilesMonitor openedFilesMonitor, string objectName,
            IValidationCompleteToken validationCompleteToken, bool isUnmountBeforeObjectDelete)
        {
            Print($"{objectName} has open files; it is left on the drive");
            // The answer is SkipItem whether or not the unmount comes before an object delete.
            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
        }

        /// <summary>
        /// Only the objects' ids are printed, and nothing is put on the clipboard.
        /// </summary>
        public void CopyLinkToClipboard(IEnumerable<IObject> filesObjects) => NotAvailable("Links", filesObjects.Select(x => x.Id));

        public void ShowOpenFileWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            Print($"{projectFile.FullPath} is open; it is skipped");
            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
        }

        public void ShowOutdatedFileCommitWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            Print($"{projectFile.FullPath} is outdated; it is not sent");
            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
        }

        public void ShowModifiedFileWarning(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            Print($"{projectItem.FullPath} is modified; it is skipped");
            validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
        }

        public void ShowUnunmountableObjectWarning(IReadOnlyCollection<ProjectItem> unmountableObjects,
            IReadOnlyCollection<ProjectItem> unmountableDueToCommonSettings)
        {
            // Both lists are joined into one comma-separated line, the unmountable objects first.
            // When both lists are empty, the output is "Drive: Not unmounted: " with nothing after
            // it.
            Print("Not unmounted: " + string.Join(", ", unmountableObjects.Concat(unmountableDueToCommonSettings).Select(x => x.FullPath)));
        }

        public void ShowProjectsExplorer(IEnumerable<string> fileNames) => NotAvailable("Projects explorer", fileNames);
        /// <summary>
        /// An empty array leaves the parentheses empty: "Drive: Recycle bin is not available in the
        /// Linux client ()".
        /// </summary>
        public void ShowRecycleBinDialog() => NotAvailable("Recycle bin", new string[0]);
        public void SetLastPipeCommand(string lastPipeCommand) => _lastPipeCommand = lastPipeCommand;

        // The Linux client opens no standalone windows of the drive.
        public void CloseAllStandaloneWindows()
        {
        }

        /// <summary>
        /// string.Join calls ToString on each item, so Guids print in their standard hyphenated
        /// form and paths print unchanged, separated by ", ".
        /// </summary>
        private static void NotAvailable<T>(string what, IEnumerable<T> items) =>
            Print($"{what} is not available in the Linux client ({string.Join(", ", items)})");

        private static void Print(string text) => Console.WriteLine($"Drive: {text}");
    }
}
