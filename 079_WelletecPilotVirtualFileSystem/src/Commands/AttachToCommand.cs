/*
 * Base for the attach-to menu entries, holding storage and context for subclasses. Visibility
 * depends on the client feature level and on the state of each selected path, and the command is
 * always enabled for paths. Its own Invoke does no storage work and returns null; subclasses that
 * attach something override it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AttachToCommand : IPilotStorageCommand
    {
        /// <summary>
        /// Protected so derived commands, such as the template command, can call storage directly.
        /// </summary>
        protected readonly IPilotStorage _storage;
        protected readonly IContextWrapper _context;

        public AttachToCommand(IPilotStorage storage, IContextWrapper context)
        {
            _storage = storage;
            _context = context;
        }

        public virtual Guid CommandId
        {
            get { return CommandIds.AttachTo; }
        }

        public virtual string CommandName
        {
            get { return CommandNames.AttachTo; }
        }

        public virtual byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public virtual string GetCaption(IEnumerable<PathInfo> paths)
        {
            return ProjectionsRepository.Properties.Resources.AttachToStorageCommand;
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
            // Feature levels are compared by order, so any level below FreezeAndPublish hides the
            // command.
            if (_context.GetClientFeatures() < ClientFeatures.FreezeAndPublish) { return false; }

            var selectedPaths = paths.ToList();
            var rootPath = PathConverter.GetVirtualDriveRootPath(_storage);

            // Every path must differ from the virtual drive root and carry neither FreezedByOther
            // nor Publishing. One such path hides the command for the whole selection, while an
            // empty selection passes All and is visible.
            return selectedPaths.All(p => PathConverter.GetAbsolutePath(p.Path, _storage) != rootPath
                                       && !p.State.HasFlag(ProjectFileState.FreezedByOther)
                                       && !p.State.HasFlag(ProjectFileState.Publishing));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            // For objects only the feature level matters; no per-object state is checked.
            if (_context.GetClientFeatures() < ClientFeatures.FreezeAndPublish) { return false; }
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
            // Unlike the other attach commands, this object overload returns null rather than
            // throwing.
            return null;
        }
    }
}
