/*
 * Commits the selected files when committing applies to them, then publishes them with a reason.
 * Both steps are performed by the injected commands, and the same extraArgs are passed to each.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class PublishWithReasonAndCommitCommand : PublishAndCommitCommand, IPilotStorageCommand
    {
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorageCommand _publishWithReasonCommand;
        private readonly IPilotStorage _storage;

        public PublishWithReasonAndCommitCommand(IPilotStorageCommand commitCommand, IPilotStorageCommand publishWithReasonCommand, IPilotStorage storage)
            : base(commitCommand, publishWithReasonCommand, storage)
        {
            _commitCommand = commitCommand;
            _publishWithReasonCommand = publishWithReasonCommand;
            _storage = storage;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // Materialized once, because the paths are used to build the PathInfo list and again
            // for both Invoke calls.
            var pathsArray = paths as string[] ?? paths.ToArray();
            var pathInfos = pathsArray.Select(path => _storage.GetPathInfo(path)).ToList();

            // A single conflicted file cancels the whole operation, so nothing is committed or
            // published.
            if ( pathInfos.Any( x => x.Icon == PilotStorageIcon.Conflict ) ) return null;

            // Commit runs only when the commit command itself reports enabled and visible, but
            // publishing follows in every non-conflict case.
            if (_commitCommand.IsEnabled(pathInfos) && _commitCommand.IsVisible(pathInfos))
            {
                _commitCommand.Invoke(pathsArray, extraArgs);
            }
            _publishWithReasonCommand.Invoke(pathsArray, extraArgs);
            return null;
        }
    }
}
