/*
 * Exposes a client-exit action that is always enabled and visible for both path and object
 * selections. Invoking it with paths asks the exit service to quit, while invoking it with objects
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class QuitClientCommand : IPilotStorageCommand
    {
        private readonly ISupportExit _supportExit;

        public QuitClientCommand(ISupportExit supportExit)
        {
            // A null exit service is rejected at construction, so Invoke can call it without
            // checking.
            if (supportExit == null) throw new ArgumentNullException("supportExit");

            _supportExit = supportExit;
        }

        public Guid CommandId => CommandIds.QuitClient;

        /// <summary>
        /// The name is empty, so this command has no name key.
        /// </summary>
        public string CommandName => string.Empty;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.ExitCommandCaption;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The paths and extraArgs are ignored; the only effect is the exit request.
            _supportExit.RequestExit();
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
