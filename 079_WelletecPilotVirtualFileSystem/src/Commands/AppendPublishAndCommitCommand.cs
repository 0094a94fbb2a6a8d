/*
 * Combines a commit with the append-publish step for one selection. Visibility and enablement come
 * from the wrapped publish command. When run, it commits first if the commit command allows it,
 * then always publishes. The controller builds it from its own commit and append-publish
 * instances. Any path showing the PublishedLock icon blocks both enablement and invocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AppendPublishAndCommitCommand : IPilotStorageCommand
    {
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorageCommand _publishCommand;
        private readonly IPilotStorage _storage;

        public AppendPublishAndCommitCommand(IPilotStorageCommand commitCommand, IPilotStorageCommand publishCommand, IPilotStorage storage)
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
            return ProjectionsRepository.Properties.Resources.AppendPublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Materialized once because the selection is enumerated twice and then handed to the
            // wrapped command.
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();
            // A published lock on any single item disables the command, whatever the wrapped
            // publish command would answer.
            if (pathsArray.Any(x => x.Icon == PilotStorageIcon.PublishedLock))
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

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            var pathsArray = paths as string[] ?? paths.ToArray();
            // Invoke gets raw path strings, so each is resolved to a PathInfo to repeat the lock
            // check and to feed the commit command's guards.
            var allItems = pathsArray.Select(path => _storage.GetPathInfo(path)).ToList();
            if (allItems.Any(x => x.Icon == PilotStorageIcon.PublishedLock))
                return null;
            // The commit runs only when the commit command would itself be enabled and visible for
            // these items; otherwise publishing goes ahead without a commit, and the commit's
            // return value is ignored.
            if (_commitCommand.IsEnabled(allItems) && _commitCommand.IsVisible(allItems))
                _commitCommand.Invoke(pathsArray, extraArgs);
            _publishCommand.Invoke(pathsArray, extraArgs);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            // Object selections are rejected, matching the false returned by both object overloads
            // above.
            throw new NotSupportedException();
        }
    }
}
