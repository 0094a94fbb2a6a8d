/*
 * Offers the storage command used to attach items, and is a base class for commands that override
 * its id, name, caption and path-based action while keeping its visibility rules. Visibility first
 * requires a high enough client feature level; for paths, each selected item must also be neither
 * the virtual drive root nor flagged Ignored or Conflicted. The object-based overloads report
 * visible but never enabled, and invoking with objects throws. The path-based Invoke does nothing
 * here and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class AttachToCommand : IPilotStorageCommand
    {
        /// <summary>
        /// Protected so derived commands, such as NewTaskFromTemplateCommand, can call the storage
        /// from their own Invoke.
        /// </summary>
        protected readonly IPilotStorage _storage;
        protected readonly IContextWrapper _context;

        public AttachToCommand(IPilotStorage storage, IContextWrapper context)
        {
            _storage = storage;
            _context = context;
        }

        /// <summary>
        /// Virtual so a subclass can give each instance its own id instead of the shared attach-to
        /// id.
        /// </summary>
        public virtual Guid CommandId => CommandIds.AttachTo;
        public virtual string CommandName => CommandNames.AttachTo;

        public virtual byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public virtual string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.AttachToStorageCommand;
        }

        public virtual bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Feature levels are compared as ordered values, so any level below the storage level
            // hides the command.
            if (_context.GetClientFeatures() < ClientFeatures.PilotStorage)
            {
                return false;
            }

            var pathsList = paths.ToList();
            // The root is computed once and each selected relative path is turned into an absolute
            // path before comparing, so the drive root is recognised however it was selected.
            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // All returns true on an empty selection, so with no paths the command is visible
            // whenever the feature check passes.
            return pathsList.All(p => PathConverter.GetAbsolutePath(p.Path, _storage) != root
                && !p.State.HasFlag(ProjectFileState.Ignored)
                && !p.State.HasFlag(ProjectFileState.Conflicted));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            // The same feature gate as the path overload, but objects need nothing further.
            if (_context.GetClientFeatures() < ClientFeatures.PilotStorage)
            {
                return false;
            }
            return true;
        }

        public bool IsVisible(IEnumerable<Guid> paths)
        {
            return false;
        }

        public virtual byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
