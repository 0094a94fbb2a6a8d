/*
 * Top-level contract for driving a projection. It mounts an object asynchronously at a target,
 * given a path to show and a version, and unmounts by file name. It maps between paths and items
 * and creates files, folders and URI-backed files. Batch operations commit, revert, download,
 * discard, refresh to the latest version or unlock by file name, while locking takes repository
 * objects instead. It also checks access and moves, handles temp-file state changes with a restore
 * callback, and is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IProjectItemsController : IDisposable
    {
        Task MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version);
        void Unmount(IEnumerable<string> fileNames);
        void RaiseProjectFilesNotification(string title, string message);
        ProjectItem GetProjectItemByPath(IReadOnlyList<string> pathParts);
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
        void UnlockFiles(IEnumerable<string> filenames, UnlockPermition unlockPermition);

        /// <summary>
        /// Проверяет возможность доступа к объекту, связанному с проецируемым файлом
        /// </summary>
        bool ValidateAccess(IItem projectItem, AccessLevel desiredAccess);

        /// <summary>
        /// Проверяет возможность перемещения
        /// </summary>
        bool ValidateMoveAccess(IItem projectItem, IItem oldParent, IItem newParent);

        bool HandleChangeTempState(IFileItem fileItem, string targetEndName, IFolderItem newParent, Action<ProjectFile> onRestored);
    }

    public enum UnlockPermition
    {
        SelfAndOthers,
        SelfOnly
    }
}
