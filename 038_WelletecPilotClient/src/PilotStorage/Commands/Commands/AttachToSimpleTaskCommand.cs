/*
 * Attaches the selected files to a simple task of one given type, using that type's Name for the
 * command name and its Title for the caption. For paths it is always enabled and visible. Object
 * selections are disabled and hidden, and Invoke rejects them with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class AttachToSimpleTaskCommand : IPilotStorageCommand
    {
        private readonly INType _type;
        private readonly IPilotStorage _storage;

        /// <summary>
        /// A fresh Guid is generated for each instance, so two commands built for the same type
        /// still have different ids.
        /// </summary>
        public Guid CommandId { get; } = Guid.NewGuid();
        public AttachToSimpleTaskCommand(INType type, IPilotStorage storage)
        {
            _type = type;
            _storage = storage;
        }

        public string CommandName
        {
            // For a type named Review the name becomes attachToReview, so distinct names depend on
            // the type names being distinct.
            get { return "attachTo" + _type.Name; }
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
