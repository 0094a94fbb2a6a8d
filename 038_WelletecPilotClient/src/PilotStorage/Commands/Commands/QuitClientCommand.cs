/*
 * A storage command that asks the client to exit. Invoking it with paths calls RequestExit on the
 * exit support object given to the constructor and returns no data. It has an empty name and
 * caption and no icon, and reports itself as disabled and hidden for both paths and objects.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    /// <summary>
    /// Выход из Pilot-ICE
    /// </summary>
    internal class QuitClientCommand : IPilotStorageCommand
    {
        private readonly ISupportExit _supportExit;

        public QuitClientCommand(ISupportExit supportExit)
        {
            // A null exit support object is rejected at construction, so Invoke can call it
            // without checks.
            if (supportExit == null)
                throw new ArgumentNullException("supportExit");
            _supportExit = supportExit;
        }

        public Guid CommandId
        {
            get { return CommandIds.QuitClient; }
        }

        public string CommandName
        {
            get { return string.Empty; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return string.Empty;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        /// <summary>
        /// The paths and extra arguments are ignored.
        /// </summary>
        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _supportExit.RequestExit();
            return null;
        }

        /// <summary>
        /// Invoking with objects always throws NotSupportedException.
        /// </summary>
        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
