/*
 * Extension helpers over the storage that resolve storage object ids to absolute paths on the
 * virtual drive, polling until the storage reports a usable path. OpenEcmSourceFile mounts an
 * object, waits on a background task until the object's path resolves, then starts the requested
 * file. GetFirstEcmDocumentItemByPath walks from a path up through parent items to the nearest
 * document item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.Client.PilotStorage
{
    static class PilotStorageExtensions
    {
        public static void OpenEcmSourceFile(this IPilotStorage storage, INObject ecmObject, Guid fileToOpenId)
        {
            // Mounts the object flattened, with an empty id list and DateTime.MinValue; the
            // resolve below waits for the mount to produce a path.
            storage.Mount(ecmObject.Id, MountTarget.Flatten, new List<Guid>(), DateTime.MinValue);
            storage.PathExists(ecmObject.Id).ContinueWith(res =>
            {
                // A faulted lookup or a null path means the mount never resolved in time, so the
                // file is not opened and no error is raised.
                if (res.IsFaulted)
                {
                    return;
                }
                if (string.IsNullOrEmpty(res.Result))
                {
                    return;
                }
                // This is a second resolve with its own up-to-ten attempts, run on the
                // continuation's thread-pool thread.
                var filePath = GetAbsolutePath(storage, fileToOpenId);
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }
                Process.Start(filePath);
            });
        }

        public static StoredProjectItem GetFirstEcmDocumentItemByPath(this IPilotStorage storage, string path)
        {
            // A path that does not resolve to a stored item returns null at once.
            var projectItem = storage.GetProjectItem(path) as StoredProjectItem;
            if (projectItem == null)
            {
                return null;
            }
            if (projectItem.StorageItem.Type.IsEcmDocument())
            {
                return projectItem;
            }

            // Walks up one parent at a time. A parent that is not a stored item becomes null and
            // ends the walk with null; the item the path named is not checked again.
            while (true)
            {
                if (projectItem != null)
                {
                    var parent = projectItem.Parent as StoredProjectItem;
                    if (parent != null && parent.StorageItem.Type.IsEcmDocument())
                    {
                        return parent;
                    }
                    projectItem = parent;
                    continue;
                }
                return null;
            }
        }

        public static Task<string> PathExists(this IPilotStorage storage, Guid id)
        {
            return Task.Factory.StartNew(() => GetAbsolutePath(storage, id));
        }

        public static Task<List<string>> PathExists(this IPilotStorage storage, IEnumerable<Guid> ids)
        {
            // Ids are resolved one after another, so each missing id can add up to about five
            // seconds. The list keeps the input order, with null where a path did not resolve.
            return Task.Factory.StartNew(() => ids.Select(guid => GetAbsolutePath(storage, guid)).ToList());
        }

        static string GetAbsolutePath(IPilotStorage storage, Guid id)
        {
            // Ten attempts with a 500 ms sleep after each failure: a path that never appears
            // returns null after ten sleeps, about five seconds.
            int attemptCount = 10;
            var virtualDriveRootPath = PathConverter.GetVirtualDriveRootPath(storage);
            while (true)
            {
                if (attemptCount == 0)
                {
                    return null;
                }
                var storagePath = storage.GetStoragePath(id);
                // A null path or the bare drive root counts as not ready yet, so the loop tries
                // again instead of returning the root.
                if (storagePath != null && storagePath != virtualDriveRootPath)
                {
                    return PathConverter.GetAbsolutePath(storagePath, storage);
                }
                Thread.Sleep(TimeSpan.FromMilliseconds(500));
                attemptCount--;
            }
        }
    }
}
