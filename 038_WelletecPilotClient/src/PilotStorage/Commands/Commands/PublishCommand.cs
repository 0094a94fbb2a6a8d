/*
 * Publishes a single file from the storage. It is shown only when the selection is exactly one
 * non-directory item that is not Ecm itself and has an Ecm item among its ancestors. It is enabled
 * only when the user has Create access on that file's parent folder. Invoke passes the paths to
 * the storage's Publish, and object-based use is not offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class PublishCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public PublishCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Publish;
        public string CommandName => CommandNames.Publish;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.PublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();

            // The directory test comes before the count test: one folder or several items both
            // give false, and an empty selection passes this test but fails the count.
            if (pathsArray.Any(x => x.IsDirectory))
                return false;

            if (pathsArray.Length != 1)
                return false;

            var path = pathsArray[0];
            // Access is checked on the parent folder's absolute path, not on the file itself.
            var targetPath = PathConverter.GetAbsolutePath(_storage.GetProjectItem(path.Path).Parent.FullPath, _storage);
            if (!_storage.GetObjectAccess(targetPath).HasFlag(AccessLevel.Create))
                return false;

            return true;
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

            ProjectItem pathItem = _storage.GetProjectItem(path.Path);
            if (path.IsEcm)
                return false;

            ProjectItem parentItem = pathItem;
            // Walks up one level per pass, looking up the current item's parent folder as a
            // project item. It returns true at the first Ecm ancestor, and false when there is no
            // parent or no project item for it. For a/b/c.txt with only a Ecm, it looks up b, then
            // a, and returns true.
            while (true)
            {

                IFolderItem parent = parentItem.Parent;
                if (parent == null)
                    return false;

                ProjectItem gParent = _storage.GetProjectItem(parent.FullPath);
                if (gParent == null)
                    return false;

                if (gParent.IsEcm)
                    return true;

                parentItem = gParent;
            }
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public virtual byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Publish(paths);

            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
