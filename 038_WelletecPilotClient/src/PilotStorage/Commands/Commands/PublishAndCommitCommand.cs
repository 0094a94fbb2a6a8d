/*
 * Combines a commit command and a publish command into one action. Enablement and visibility are
 * delegated to the publish command, but any item with the Ecm icon disables the command. Invoke
 * commits first when the commit command accepts the selection, then always publishes. Both inner
 * commands are supplied by the caller. Object-based use is not offered: those checks return false
 * and that Invoke throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class PublishAndCommitCommand : IPilotStorageCommand
    {
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorageCommand _publishCommand;
        private readonly IPilotStorage _storage;

        public PublishAndCommitCommand(IPilotStorageCommand commitCommand, IPilotStorageCommand publishCommand, IPilotStorage storage)
        {
            _commitCommand = commitCommand;
            _publishCommand = publishCommand;
            _storage = storage;
        }

        public Guid CommandId => CommandIds.PublishAndCommit;
        public string CommandName => CommandNames.CommitAndPublish;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.PublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Reuses the array when one is passed, and hands the array on so the inner command
            // does not enumerate a lazy sequence again.
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();

            if (pathsArray.Any(x => x.Icon == PilotStorageIcon.Ecm))
                return false;

            return _publishCommand.IsEnabled(pathsArray);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();
            return _publishCommand.IsVisible(pathsArray);
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public virtual byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            var pathsArray = paths as string[] ?? paths.ToArray();
            // Invoke gets plain strings, so each is resolved back to a PathInfo to repeat the Ecm
            // check, which does not rely on IsEnabled having run.
            var pathsInfo = pathsArray.Select(path => _storage.GetPathInfo(path)).ToList();
            if (pathsInfo.Any(x => x.Icon == PilotStorageIcon.Ecm))
                return null;

            // When the commit command is disabled or hidden for these items, commit is skipped
            // rather than failing, and publishing still happens.
            if (_commitCommand.IsEnabled(pathsInfo) && _commitCommand.IsVisible(pathsInfo))
            {
                _commitCommand.Invoke(pathsArray, extraArgs);
            }
            _publishCommand.Invoke(pathsArray, extraArgs);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
