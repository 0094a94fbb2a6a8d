/*
 * Controls the items of mounted projects. It mounts objects, and pathToShow defaults to null. It
 * unmounts project files and raises notifications with a title and message. It resolves items from
 * split path parts and creates files and folders under a folder item. It runs the same per-file
 * version operations and dialogs as the storage service. It exposes the awaiting-for-restore queue
 * and is disposable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.ProjectFiles.Queues;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IProjectItemsController : IDisposable
    {
        void MountObject(NObject obj, List<Guid> pathToShow = null);
        void UnmountProjectFiles(IEnumerable<string> fileNames);
        void RaiseProjectFilesNotification(string title, string message);
        IAwaitingForRestore AwaitingForRestore { get; }
        ProjectItem GetProjectItemByPath(string[] pathParts);
        ProjectItem CreateFile(IFolderItem parent, string filename);
        ProjectItem CreateFolder(IFolderItem parent, string name);
        void CommitEditedFiles(IEnumerable<string> filenames);
        void RevertEditedFiles(IEnumerable<string> filenames);
        void DownloadFiles(IEnumerable<string> filenames);
        void DiscardFiles(IEnumerable<string> filenames);
        void GetLatestVersion(IEnumerable<string> filenames);
        void ShowSharingSettingsDialog(IEnumerable<string> filenames);
        void ShowHistoryDialog(IEnumerable<string> filenames);
    }
}
