/*
 * Main storage facade of the virtual drive. It combines storage info, storage-item lookup, state
 * notifications, path info and mounting, and adds the user-facing file operations that commands
 * invoke. Most operations take file names, and many also have an overload taking repository
 * objects, so the same command can run on drive paths or on objects. Dialog-related methods let
 * commands open sharing, history, properties and chat windows.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IPilotStorage : IPilotStorageInfo,
        IStorageObjectProvider,
        IProjectItemStateChangedNotifier,
        IProjectItemStateListener,
        IDisposable,
        IPathInfoProvider,
        IMounter
    {
        void Unmount(IEnumerable<string> fileNames);

        /// <summary>
        /// Unmount all object children
        /// </summary>
        /// <param name="parentId">id of parent object ot unmount all children</param>
        void UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken);
        
        /// <summary>
        /// UpdateFilesAttributesCommand passes a path built by PathConverter.GetAbsolutePath and
        /// tests the result for the Edit flag.
        /// </summary>
        AccessLevel GetObjectAccess(string absolutePath);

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
        /// <summary>
        /// UnsubscribeCommand forwards its path selection here directly and returns no data.
        /// </summary>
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
        void PublishWithReason(IEnumerable<string> filenames, string reason);
        void AppendPublish(IEnumerable<string> filenames);
        /// <summary>
        /// Target of UpdateFilesAttributesCommand, which gates it on an ECM parent and on matching
        /// auto-fill settings.
        /// </summary>
        void UpdateFilesAttributes(IEnumerable<string> filenames);

        void ShowPropertiesDialog(IEnumerable<string> filenames);
        void ShowPropertiesDialog(IEnumerable<IObject> filenames);

        void NotifyFilesCleared(IEnumerable<Guid> fileIds);

        void ShowChatDialog(IEnumerable<string> filenames);
        void ShowChatDialog(IEnumerable<IObject> filenames);

        /// <summary>
        /// The commands treat a null result as an unknown path and stop checking at that point.
        /// </summary>
        ProjectItem GetProjectItem(string path);

        /// <summary>
        /// Overload that identifies the item by a chain of object ids instead of the relative path
        /// used by IPathInfoProvider.
        /// </summary>
        PathInfo GetPathInfo(List<Guid> path);

    void AttachToSimpleTask(INType type, IEnumerable<string> paths);
        /// <summary>
        /// The older drive commands' form: a new task of the given kind in the workflow editor.
        /// </summary>
        void AttachToTask(TaskKind kind, IEnumerable<string> paths);
    void AttachToWorkflow(INType type, IEnumerable<string> paths);
        void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames);
        void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths);

        /// <summary>
        /// Used by the object-based checks of UnsubscribeCommand: None hides the command, and only
        /// Subscribed enables it.
        /// </summary>
        SubscriptionState GetSubscriptionState(IObject objectForCheck);

        IVDriveProjectionsRepository GetVDriveProjectionsRepository();

        /// <summary>
        /// Dispatcher of the storage thread, the same kind of object IPlatformSpecifics receives
        /// when creating the recycle bin.
        /// </summary>
        IContextThreadDispatcher GetDispatcher();
    }
}
