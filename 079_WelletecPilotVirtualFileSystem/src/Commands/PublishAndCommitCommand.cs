/*
 * Combines a commit command and a publish command into one action for selected paths. Enablement
 * and visibility are delegated to the publish command, and any conflicted item disables the action
 * before that check. On invoke, the paths are materialized once and each one is resolved to a
 * PathInfo through storage; a conflicted item stops everything. Otherwise commit runs only if it
 * is both enabled and visible for those items, and publish runs after it either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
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
            return Resources.PublishCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Reuses the caller's array when there is one, otherwise copies once, so the sequence
            // is not enumerated twice.
            var pathsArray = paths as PathInfo[] ?? paths.ToArray();
            if (pathsArray.Any(x => x.Icon == PilotStorageIcon.Conflicted))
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
            var arrayPaths = paths as string[] ?? paths.ToArray();
            // Invoke receives only path strings, so each PathInfo is fetched from storage to run
            // the conflict check and the commit checks.
            var pathInfos = arrayPaths.Select(path => _storage.GetPathInfo(path)).ToList();
            if (pathInfos.Any(x => x.Icon == PilotStorageIcon.Conflicted))
                return null;

            // Commit runs before publish when it applies; when commit is not applicable it is
            // skipped and publish still runs.
            if (_commitCommand.IsEnabled(pathInfos) && _commitCommand.IsVisible(pathInfos))
                _commitCommand.Invoke(arrayPaths, extraArgs);
            _publishCommand.Invoke(arrayPaths, extraArgs);
 
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
