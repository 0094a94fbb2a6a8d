/*
 * Attaches the selected files to a workflow of one given type by delegating to the storage's
 * AttachToWorkflow. The caption comes from the type's Title, and the command is always enabled and
 * visible for paths. Object selections are refused.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class AttachToWorkflowCommand : IPilotStorageCommand
    {
        private readonly INType _type;
        private readonly IPilotStorage _storage;

        /// <summary>
        /// Generated once per instance and reused by CommandName, so the name and the id stay
        /// paired for the life of the command.
        /// </summary>
        public Guid CommandId { get; } = Guid.NewGuid();
        public AttachToWorkflowCommand(INType type, IPilotStorage storage)
        {
            _type = type;
            _storage = storage;
        }

        public string CommandName
        {
            // The N format writes the Guid as 32 hex digits without hyphens. A type named Approval
            // therefore gives Approval followed by those 32 digits, and the suffix keeps names
            // distinct even when type names repeat.
            get { return _type.Name + CommandId.ToString("N"); }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _type.Title;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        /// <summary>
        /// Reports itself disabled and hidden for objects, since Invoke for objects throws
        /// NotSupportedException.
        /// </summary>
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
            _storage.AttachToWorkflow(_type, paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
