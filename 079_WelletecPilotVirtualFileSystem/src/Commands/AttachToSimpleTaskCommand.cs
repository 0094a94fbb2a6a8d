/*
 * Attaches the selected paths to a simple task of one root task type. The type supplies the
 * caption and the tail of the command name, and storage.AttachToSimpleTask does the work. The
 * controller creates one instance per root task type each time its task commands are requested.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AttachToSimpleTaskCommand : IPilotStorageCommand
    {
        private readonly INType _type;
        private readonly IPilotStorage _storage;

        /// <summary>
        /// A new Guid is drawn per instance, so a recreated command for the same type gets a
        /// different id.
        /// </summary>
        public Guid CommandId { get; } = Guid.NewGuid();

        public AttachToSimpleTaskCommand(INType type, IPilotStorage storage)
        {
            _type = type;
            _storage = storage;
        }

        public string CommandName
        {
            // The controller's RegisterCommand replaces commands by this name, so two task types
            // with the same Name collide and only the later one stays registered.
            get { return "AttachToSimpleTaskCommand" + _type.Name; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _type.Title;
        }

        /// <summary>
        /// Always enabled and visible for paths, with no feature-level, state or selection-size
        /// check.
        /// </summary>
        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.AttachToSimpleTask(_type, paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
