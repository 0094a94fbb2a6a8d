/*
 * Offers the append-publish action for a single file that sits inside an ECM document folder.
 * IsVisible walks up from the file's project item to its nearest ECM ancestor. It shows the
 * command only when that ancestor's folder node holds at least two files and its actual snapshot
 * includes an XPS-like file. IsEnabled separately requires Edit access to the object behind the
 * file's parent folder, Invoke hands the paths to the storage's AppendPublish, and object
 * selections are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class AppendPublishCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public AppendPublishCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.AppendPublish;
        public string CommandName => Welletec.Pilot.Client.PilotStorage.Commands.CommandNames.AppendPublish;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.AppendPublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Reuses the input when it is already an array, so the sequence is enumerated only
            // once. Directories are rejected before the count check, and an empty selection fails
            // the count check.
            var infos = paths as PathInfo[] ?? paths.ToArray();
            if (infos.Any(x => x.IsDirectory))
                return false;
            if (infos.Length != 1)
                return false;

            var pathInfo = infos[0];
            // Access is checked on the containing folder's object rather than on the file, so Edit
            // rights on that object decide enablement.
            var dirPath = _storage.GetProjectItem(pathInfo.Path).Parent.FullPath;
            var objectPath = PathConverter.GetAbsolutePath(dirPath, _storage);
            if (!_storage.GetObjectAccess(objectPath).HasFlag(AccessLevel.Edit))
                return false;

            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var infos = paths as PathInfo[] ?? paths.ToArray();
            if (infos.Any(x => x.IsDirectory))
                return false;
            if (infos.Length != 1)
                return false;

            var pathInfo = infos[0];
            var pathToFileItem = _storage.GetProjectItem(pathInfo.Path);

            if ( pathInfo.IsEcm )
                return false;


            // Climbs one level per pass, and the first ECM ancestor settles the answer. Reaching a
            // node with no parent, or with no project item, hides the command.
            while (true)
            {
                var parent = pathToFileItem.Parent;
                if ( parent == null )
                    return false;
                var parentItem = _storage.GetProjectItem( parent.FullPath );
                if ( parentItem == null )
                    return false;

                if ( parentItem.IsEcm ) 
                {
                    var storedProjectItem = parentItem as StoredProjectItem;
                    // Counts the file children of the tree node above the current item. For
                    // example, an ECM folder holding one file hides the command, while two or more
                    // go on to the XPS check.
                    if ( parent.Children.OfType<ProjectFile>().Count() < 2 )
                        return false;
                    // If the ECM item is not a StoredProjectItem, the null-conditional yields null
                    // and the comparison returns false.
                    return storedProjectItem?.StorageItem.ActualFileSnapshot.Files
                        .ToList().FirstOrDefault( f => FileExtensionHelper.IsXpsAlike( f.Name ) ) != null;
                }

                pathToFileItem = parentItem;
            }
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.AppendPublish(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
