/*
 * Runs an optional commit followed by a publish on the selected storage paths, by delegating to
 * two injected commands. Visibility comes from the publish command alone. Enabling also requires
 * that no selected path carries the Empty storage icon. Invoke looks up path info for each string
 * path through the storage and aborts on any Empty icon. It then runs commit only when that
 * command reports itself both enabled and visible, and always runs publish afterwards. The
 * object-based overloads are never visible or enabled, and invoking them throws.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class AppendPublishAndCommitCommand : IPilotStorageCommand
    {
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorageCommand _publishCommand;
        private readonly IPilotStorage _storage;

        public AppendPublishAndCommitCommand(IPilotStorageCommand commitCommand, 
            IPilotStorageCommand publishCommand, 
            IPilotStorage storage)
        {
            _commitCommand = commitCommand;
            _publishCommand = publishCommand;
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.AppendPublishAndCommit; }
        }

        public string CommandName
        {
            get { return CommandNames.CommitAndAppendPublish; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.AppendPublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // The sequence is materialized once, so it is enumerated a single time across the Any
            // check and the delegated call; an array passed in is reused as is.
            var files = paths as PathInfo[] ?? paths.ToArray();
            if (files.Any(x => x.Icon == PilotStorageIcon.Empty))
            {
                return false;
            }

            return _publishCommand.IsEnabled(files);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var files = paths as PathInfo[] ?? paths.ToArray();
            return _publishCommand.IsVisible(files);
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            var files = paths as string[] ?? paths.ToArray();
            var pathInfos = files.Select(path => _storage.GetPathInfo(path)).ToList();
            // An Empty icon on any path cancels the whole operation before either command runs,
            // matching the check in IsEnabled.
            if (pathInfos.Any(x => x.Icon == PilotStorageIcon.Empty))
            {
                return null;
            }

            // Commit depends on the commit command's own checks, while publish below runs whether
            // or not commit ran; both Invoke paths return null.
            if (_commitCommand.IsEnabled(pathInfos) && _commitCommand.IsVisible(pathInfos))
            {
                _commitCommand.Invoke(files, extraArgs);
            }

            _publishCommand.Invoke(files, extraArgs);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
