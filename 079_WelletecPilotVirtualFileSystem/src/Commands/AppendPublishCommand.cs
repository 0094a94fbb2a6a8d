/*
 * Offers append-publish for exactly one file. It is shown only when the nearest ECM ancestor of
 * the file is a stored item whose current file snapshot holds an XPS-like file. It is enabled only
 * when the user holds Create access on the file's parent folder. Invocation passes the paths
 * straight to storage.AppendPublish and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AppendPublishCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public AppendPublishCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.AppendPublish; }
        }

        public string CommandName
        {
            get { return CommandNames.AppendPublish; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return ProjectionsRepository.Properties.Resources.AppendPublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();
            // Any directory in the selection disables the command, and so does an empty or
            // multi-item selection; for example, two files give Length 2 and false.
            if (pathsArray.Any(x => x.IsDirectory))
                return false;
            if (pathsArray.Length != 1)
                return false;
            var path = pathsArray[0];
            // The parent's storage path is converted to an absolute path before the access lookup,
            // and only the Create flag counts; other access flags alone leave the command
            // disabled.
            var folderPath = PathConverter.GetAbsolutePath(_storage.GetProjectItem(path.Path).Parent.FullPath, _storage);
            return _storage.GetObjectAccess(folderPath).HasFlag(AccessLevel.Create);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }


        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();
            if (pathsArray.Any(x => x.IsDirectory))
                return false;
            if (pathsArray.Length != 1)
                return false;
            var path = pathsArray[0];
            var projectItem = _storage.GetProjectItem(path.Path);
            // A file that is itself an ECM item is never offered this command.
            if (path.IsEcm)
                return false;

            // Walks up one parent at a time and the first ECM ancestor decides the result;
            // reaching the root or an unresolvable parent means hidden. Example: for a/b/c.dwg
            // with b not ECM and a ECM, the loop checks b, moves up, then inspects a's files.
            while (true)
            {
                var parent = projectItem.Parent;
                if (parent == null)
                    return false;
                var parentItem = _storage.GetProjectItem(parent.FullPath);
                if (parentItem == null)
                    return false;
                if (parentItem.IsEcm)
                {
                    // If the ECM ancestor is not a StoredProjectItem, storageItem is null, the ?.
                    // chain yields null and the command stays hidden.
                    var storageItem = parentItem as StoredProjectItem;
                    var fileWithXps = storageItem?.StorageItem.ActualFileSnapshot.Files.ToList()
                        .FirstOrDefault(f => Pilot.Common.FileExtensionHelper.IsXpsAlike(f.Name));
                    return fileWithXps != null;
                }
                projectItem = parentItem;
            }
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // Invoke repeats none of the single-file, visibility or access checks and forwards
            // every given path.
            _storage.AppendPublish(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
