/*
 * Main virtual-drive storage contract. It combines the info, data object, state notification, path
 * and mount interfaces with file operations. Most operations take a batch of drive paths, and many
 * have an overload taking IObject values instead. Besides storage actions such as commit, revert,
 * download, lock, freeze and publish, it opens sharing, history, properties and chat dialogs and
 * attaches files to tasks or workflows.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IPilotStorage : IPilotStorageInfo, IStorageDataObjectProvider, IProjectItemStateChangedNotifier, IProjectItemStateListener, IDisposable, IPathInfoProvider, IMounter
    {
        /// <summary>
        /// Размонтирует указанные файлы из VDrive
        /// </summary>
        /// <param name="fileNames">Файлы для размонтирования</param>
        void Unmount(IEnumerable<string> fileNames);

        /// <summary>
        /// Addresses the parent by id rather than by path; the token has the same validation token
        /// type that processing-task validation callbacks receive.
        /// </summary>
        void UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken);

        /// <summary>
        /// Проверяет права пользователя, которые он имеет на объект VDrive по указанному пути
        /// </summary>
        /// <param name="absolutePath">Абсолютный путь объекта VDrive для проверки</param>
        /// <returns>Уровень доступа для объекта VDrive</returns>
        AccessLevel GetObjectAccess(string absolutePath);

        /// <summary>
        /// Object-based counterpart of the path overload above, for callers that hold an object
        /// rather than a drive path.
        /// </summary>
        AccessLevel GetObjectAccess(IObject objectForCalc);

        void CommitEditedFiles(IEnumerable<string> filenames);
        void RevertEditedFiles(IEnumerable<string> filenames);
        void DownloadFiles(IEnumerable<string> filenames);
        void DiscardFiles(IEnumerable<string> filenames);
        void GetLatestVersion(IEnumerable<string> filenames);
        void ShowSharingSettingsDialog(IEnumerable<string> filenames);
        void ShowSharingSettingsDialog(IEnumerable<IObject> filenames);
        void ShowHistoryDialog(IEnumerable<string> filenames);
        void Subscribe(IEnumerable<string> fileNames);
        void Subscribe(IEnumerable<IObject> fileNames);
        void Unsubscribe(IEnumerable<string> fileNames);
        void Unsubscribe(IEnumerable<IObject> fileNames);
        void LockFiles(IEnumerable<string> filenames);
        void LockFiles(IEnumerable<IObject> filenames);
        void UnlockFiles(IEnumerable<string> filenames);
        void UnlockFiles(IEnumerable<IObject> filenames);
        void CopyLinkToClipboard(IEnumerable<string> filenames);
        void CopyLinkToClipboard(IEnumerable<IObject> filenames);
        void Freeze(IEnumerable<string> filenames);
        void Freeze(IEnumerable<IObject> filenames);
        void Unfreeze(IEnumerable<string> filenames);
        void Unfreeze(IEnumerable<IObject> filenames);
        void Publish(IEnumerable<string> filenames);
        /// <summary>
        /// Same as Publish, but carries a reason string with the files.
        /// </summary>
        void PublishWithReason(IEnumerable<string> filenames, string reason);
        void AppendPublish(IEnumerable<string> filenames);
        void UpdateFilesAttributes(IEnumerable<string> filenames);
        void ShowPropertiesDialog(IEnumerable<string> filenames);
        void ShowPropertiesDialog(IEnumerable<IObject> filenames);
        /// <summary>
        /// Reports cleared files by id, not by path, unlike the path-based operations around it.
        /// </summary>
        void NotifyFilesCleared(IEnumerable<Guid> fileIds);
        void ShowChatDialog(IEnumerable<string> filenames);
        void ShowChatDialog(IEnumerable<IObject> filenames);
        /// <summary>
        /// Resolves a drive path to its project item; GetPathInfo instead works from a list of ids
        /// forming a path.
        /// </summary>
        ProjectItem GetProjectItem(string path);
        PathInfo GetPathInfo(List<Guid> path);
        /// <summary>
        /// The attach methods pick the target in different ways: an INType for the task or workflow
        /// kind, a template folder to choose from, or an already chosen template.
        /// </summary>
        void AttachToSimpleTask(INType type, IEnumerable<string> paths);
        void AttachToWorkflow(INType type, IEnumerable<string> paths);
        void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames);
        void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths);

        /// <summary>
        /// Object-based check that matches the Subscribe and Unsubscribe overloads.
        /// </summary>
        bool IsSubscribed(IObject objectForCheck);
    }
}
