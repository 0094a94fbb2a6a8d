/*
 * Attaches selected paths to a workflow of one root workflow type through
 * storage.AttachToWorkflow. The type's Title is the caption and its Name completes the command
 * name. It mirrors AttachToSimpleTaskCommand and is created per root workflow type by the
 * controller's GetWorkflowCommands.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AttachToWorkflowCommand : IPilotStorageCommand
    {
        private readonly INType _type;
        private readonly IPilotStorage _storage;

        /// <summary>
        /// Fresh Guid per instance, so an id handed out earlier stops resolving once the controller
        /// registers a replacement for the same type name.
        /// </summary>
        public Guid CommandId { get; } = Guid.NewGuid();

        public AttachToWorkflowCommand(INType type, IPilotStorage storage)
        {
            _type = type;
            _storage = storage;
        }

        public string CommandName
        {
            // RegisterCommand uses this name as its key; because the prefix differs from the
            // simple-task one, a workflow command never replaces a task command.
            get { return "AttachToWorkflowCommand" + _type.Name; }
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
        /// Paths are always accepted, with no feature level, state or selection-size check.
        /// </summary>
        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        /// <summary>
        /// Like the simple-task command, this reports disabled and hidden for object selections,
        /// since invoking it with objects throws NotSupportedException.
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
