/*
 * Publishes a single file and provides variants that add a reason or commit first. PublishCommand
 * is enabled only for exactly one file whose parent object grants edit access, and visible only
 * when that file is not ECM itself but some ancestor project item is. PublishWithReasonCommand
 * keeps those checks and sends extraArgs to storage as the reason.
 * PublishWithReasonAndCommitCommand reuses the commit-then-publish flow of PublishAndCommitCommand
 * with the reason variant as the publish step, so its enablement and visibility also come from
 * that variant through the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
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
            return Resources.PublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            var items = paths as PathInfo[] ?? paths.ToArray();
            // A folder anywhere in the selection, or any count other than exactly one item
            // (including an empty selection), disables the command.
            if (items.Any(x => x.IsDirectory))
            {
                return false;
            }

            if (items.Length != 1)
            {
                return false;
            }
            var item = items[0];
            // Access is read for the file's parent rather than the file: the parent's full path is
            // converted and its access looked up.
            var objId = PathConverter.GetAbsolutePath(_storage.GetProjectItem(item.Path).Parent.FullPath, _storage);
            var access = _storage.GetObjectAccess(objId);
            if (!access.HasFlag(AccessLevel.Edit))
            {
                return false;
            }

            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var items = paths as PathInfo[] ?? paths.ToArray();
            if (items.Any(x => x.IsDirectory))
            {
                return false;
            }

            if (items.Length != 1)
            {
                return false;
            }

            var item = items[0];
            var projectItem = _storage.GetProjectItem(item.Path);

            // A file that is itself ECM is never offered publishing.
            if (item.IsEcm)
                return false;

            var parent = projectItem.Parent;
            // Walks up the parent chain, looking up each parent path again as a project item; the
            // first ECM ancestor makes the command visible, and a null parent or a path with no
            // project item hides it. Example: for a file in folder A inside ECM project P, A is
            // not ECM so the loop moves up, and P is ECM, so the result is true.
            while (true)
            {
                if (parent == null)
                    return false;

                var project = _storage.GetProjectItem(parent.FullPath);
                if (project == null)
                    return false;

                if (project.IsEcm)
                    return true;

                projectItem = project;
                parent = projectItem.Parent;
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

    internal class PublishWithReasonAndCommitCommand : PublishAndCommitCommand, IPilotStorageCommand
    {
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorageCommand _publishWithReasonCommand;
        private readonly IPilotStorage _storage;

        public PublishWithReasonAndCommitCommand(IPilotStorageCommand commitCommand, IPilotStorageCommand publishWithReasonCommand, IPilotStorage storage)
            : base(commitCommand, publishWithReasonCommand, storage)
        {
            _commitCommand = commitCommand;
            _publishWithReasonCommand = publishWithReasonCommand;
            _storage = storage;
        }

        /// <summary>
        /// Same order as the base: stop on conflict, commit if enabled and visible, then publish
        /// with the reason taken from extraArgs.
        /// </summary>
        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            var arrayPaths = paths as string[] ?? paths.ToArray();
            var pathInfos = arrayPaths.Select(path => _storage.GetPathInfo(path)).ToList();
            if (pathInfos.Any(x => x.Icon == PilotStorageIcon.Conflicted))
                return null;

            if (_commitCommand.IsEnabled(pathInfos) && _commitCommand.IsVisible(pathInfos))
                _commitCommand.Invoke(arrayPaths, extraArgs);
            _publishWithReasonCommand.Invoke(arrayPaths, extraArgs);
            return null;
        }
    }

    internal class PublishWithReasonCommand : PublishCommand, IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public PublishWithReasonCommand(IPilotStorage storage) : base(storage)
        {
            _storage = storage;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // extraArgs is passed to storage as the reason text, while the enablement and
            // visibility checks inherited from PublishCommand apply unchanged.
            _storage.PublishWithReason(paths, extraArgs);
            return null;
        }
    }
}
