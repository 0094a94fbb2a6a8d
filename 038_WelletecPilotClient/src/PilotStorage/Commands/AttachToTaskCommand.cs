/*
 * Storage command that attaches the selected paths to a task. It reports a fixed id, name and
 * caption, and an icon read once into a static field and shared by every instance. It is always
 * enabled, and when invoked it hands the paths to the storage's AttachToTask with TaskKind.Task.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.Client.PilotStorage.Commands.Commands;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class AttachToTaskCommand : AttachToCommand
    {
        /// <summary>
        /// Static, so the image file is loaded once per process rather than per command instance or
        /// per menu refresh.
        /// </summary>
        private static readonly byte[] Icon = IconsLoader.LoadIcon("attach_to_task.png");

        public AttachToTaskCommand(IPilotStorage storage, IContextWrapper context) : base(storage, context)
        {
        }

        public override Guid CommandId => CommandIds.AttachToTask;

        public override string CommandName => CommandNames.AttachToTask;

        public override byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return Icon;
        }

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return LocalizationResources.AttachToTaskStorageCommand;
        }

        public override bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.AttachToTask(TaskKind.Task, paths);
            // The command produces no output bytes; the storage call does all of the work.
            return null;
        }
    }
}
