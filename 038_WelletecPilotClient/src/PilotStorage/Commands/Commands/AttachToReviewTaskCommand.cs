/*
 * A storage command that attaches the selected files to a review task. It reports a fixed id,
 * name, localised caption and icon, and it is enabled for any selection. On invoke, it passes the
 * paths to the storage's AttachToTask with TaskKind.Review.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    /// <summary>
    /// Команда "Добавить в обзор" для файлов в проекции
    /// </summary>
    internal class AttachToReviewTaskCommand : AttachToCommand
    {
        public AttachToReviewTaskCommand(IPilotStorage storage, IContextWrapper context)
            : base(storage, context)
        {
        }

        public override Guid CommandId
        {
            get { return CommandIds.AttachToReviewTask; }
        }

        public override string CommandName
        {
            get { return CommandNames.AttachToReviewTask; }
        }

        public override byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return Icon;
        }

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return LocalizationResources.AttachToReviewTaskStorageCommand;
        }

        public override bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Nothing about the selection is checked: the command counts as enabled for any set of
            // paths, including an empty one.
            return true;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.AttachToTask(TaskKind.Review, paths);
            // The command returns no payload to its caller; the attachment happens entirely inside
            // AttachToTask.
            return null;
        }

        /// <summary>
        /// Loaded once, when the class is first used, and the same array is returned by
        /// GetIcon16X16 for every selection.
        /// </summary>
        private static readonly byte[] Icon = IconsLoader.LoadIcon("attach_to_review_task.png");
    }
}
