using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Working with a virtual disk paths
    /// </summary>
    public static class VirtualDrivePathsHelper
    {
        /// <summary>
        /// Gets the path to the mounted parent.
        /// </summary>
        /// <param name="fileObject">The file object.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <returns>
        /// The list of file ids.
        /// </returns>
        public static List<Guid> GetPathToMountedParent(this IObject fileObject, ISettingsProvider settingsProvider)
        {
            // The list starts with the object and adds each parent, ending at the first mounted
            // ancestor; it is empty when none is reached.
            var filePath = new List<Guid>() { fileObject.Id };
            var parent = fileObject;

            var mountedSettingsProvider = new MountedSettingsProvider(settingsProvider);
            var mounted = mountedSettingsProvider.GetIds().ToList();

            var mountedWorkFolderSettingsProvider = new MountedWorkFolderSettingsProvider(settingsProvider);
            var mountedWorkFolder = mountedWorkFolderSettingsProvider.GetIds();
            mounted.AddRange(mountedWorkFolder);
            // The object itself is mounted, so the result holds only its id.
            if (mounted.Contains(parent.Id))
            {
                return filePath;
            }

            do
            {
                // A mountable ancestor that is not mounted cuts the path off: the object is not
                // reachable on the drive.
                if (parent.Type.IsMountable && !mounted.Contains(parent.Id))
                {
                    return new List<Guid>();
                }

                parent = parent.Parent;
                if (parent == null)
                {
                    return new List<Guid>();
                }

                filePath.Add(parent.Id);
            }
            while (!mounted.Contains(parent.Id));

            return filePath;
        }

        /// <summary>
        /// Determines whether the specified path is in ecm document.
        /// </summary>
        /// <param name="pathInfo">Path to file</param>
        /// <param name="storage">The Pilot storage</param>
        /// <param name="id">Id of the found document</param>
        /// <returns>
        /// true, if the found directory is a document; false otherwise
        /// </returns>
        public static bool IsInEcmDocument(this PathInfo pathInfo, IPilotStorage storage, out Guid id)
        {
            var path = PathConverter.GetAbsolutePath(pathInfo.Path, storage);
            var item = storage.GetStorageItem(path, (obj, state, p) => new { DataObject = obj });
            id = Guid.Empty;
            // A path that is itself a mountable document with files does not count as being inside
            // one.
            if (item.DataObject.Type.IsMountable && item.DataObject.Type.HasFiles)
            {
                return false;
            }

            while (true)
            {
                var folder = VirtualDriveTools.GetParentPath(path);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return false;
                }

                var parentItem = storage.GetStorageItem(folder, (obj, state, p) => new { DataObject = obj });
                // Id is assigned before the check, so on a false result it may hold the last
                // parent looked at rather than Guid.Empty.
                id = parentItem?.DataObject?.Id ?? Guid.Empty;
                if (parentItem?.DataObject?.Type != null && parentItem.DataObject.Type.IsMountable && parentItem.DataObject.Type.HasFiles)
                {
                    return true;
                }

                path = folder;
            }
        }

        /// <summary>
        /// Gets the ECM document identifier.
        /// </summary>
        /// <param name="pathInfo">Path to file</param>
        /// <param name="storage">The Pilot storage</param>
        /// <returns>
        /// Id of the found document
        /// </returns>
        public static Guid GetEcmDocumentId(this PathInfo pathInfo, IPilotStorage storage)
        {
            var path = PathConverter.GetAbsolutePath(pathInfo.Path, storage);
            var item = storage.GetStorageItem(path, (obj, state, p) => new { DataObject = obj });
            // The same rules as IsInEcmDocument, returning Guid.Empty instead of false.
            if (item.DataObject.Type.IsMountable && item.DataObject.Type.HasFiles)
            {
                return Guid.Empty;
            }

            while (true)
            {
                var folder = VirtualDriveTools.GetParentPath(path);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return Guid.Empty;
                }

                var parentItem = storage.GetStorageItem(folder, (obj, state, p) => new { DataObject = obj });
                if (parentItem?.DataObject?.Type != null && parentItem.DataObject.Type.IsMountable && parentItem.DataObject.Type.HasFiles)
                {
                    return parentItem.DataObject.Id;
                }

                path = folder;
            }
        }
    }
}
