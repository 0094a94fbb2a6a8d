/*
 * Storage service combining mount information with disposal. It mounts repository objects,
 * optionally revealing a child path, and unmounts objects or project files. It maps absolute paths
 * to object ids, access levels, file state and history presence. It runs commit, revert, download,
 * discard and get-latest on batches of file names, and opens sharing and history dialogs. It also
 * manages subscriptions on file names. Unmounting an object takes a validation token from the
 * delete-object flow.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IPilotStorage : IPilotStorageInfo, IDisposable
    {
        void MountObject(NObject obj);
        void MountObjectAndShowChild(NObject obj, List<Guid> pathToShow);
        void UnmountProjectFiles(IEnumerable<string> fileNames);
        void UnmountObject(NObject objToUnmount, IValidationCompleteToken deleteObjectValidationToken);
        Guid GetObjectId(string absolutePath);
        AccessLevel GetObjectAccess(string absolutePath);
        void CommitEditedFiles(IEnumerable<string> filenames);
        void RevertEditedFiles(IEnumerable<string> filenames);
        void DownloadFiles(IEnumerable<string> filenames);
        void DiscardFiles(IEnumerable<string> filenames);
        void GetLatestVersion(IEnumerable<string> filenames);
        void ShowSharingSettingsDialog(IEnumerable<string> filenames);
        void ShowHistoryDialog(IEnumerable<string> filenames);
        ProjectFileState GetState(string filePath);
        bool HasHistory(string filePath);
        bool HasSubscribers(string[] fileNames);
        void Subscribe(IEnumerable<string> fileNames);
        void Unsubscribe(IEnumerable<string> fileNames);
    }
}
