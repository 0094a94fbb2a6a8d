/*
 * Declares the controller contract for project items: mounting an object at a MountTarget, finding
 * items by path, creating files and folders, and running batch operations on files. Most batch
 * methods name their files with IEnumerable<string>. LockFiles takes IObject instances instead,
 * and GetObjectByPath maps file names back to IObject.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IProjectItemsController : IDisposable
    {
        /// <summary>
        /// pathToShow is a list of Guids, the same shape that GetPath turns into a string.
        /// </summary>
        void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version);

        void Unmount(IEnumerable<string> fileNames);

        void RaiseProjectFilesNotification(string title, string message);

        ProjectItem GetProjectItemByPath(string[] pathParts);

        string GetPath(List<Guid> path);

        ProjectItem CreateFile(IFolderItem parent, string filename);

        ProjectItem CreateFolder(IFolderItem parent, string name);

        ProjectItem CreateUriFile(Guid fileId, string fileName);

        void CommitEditedFiles(IEnumerable<string> filenames);

        void RevertEditedFiles(IEnumerable<string> filenames);

        void DownloadFiles(IEnumerable<string> filenames);

        void DiscardFiles(IEnumerable<string> filenames);

        void GetLatestVersion(IEnumerable<string> filenames);

        void LockFiles(IEnumerable<IObject> filenames);

        /// <summary>
        /// unlockPermition picks either SelfAndOthers or SelfOnly, the two values declared in
        /// UnlockPermition.
        /// </summary>
        void UnlockFiles(IEnumerable<string> filenames, UnlockPermition unlockPermition);

        IEnumerable<IObject> GetObjectByPath(IEnumerable<string> fileNames);
    }
}
