/*
 * Maps each PilotStorageCommand value to a command id, looks that command up in
 * ICommandsController, and then either tests or runs it against the given paths. Every incoming
 * path loses its first three characters before use. CanExecute turns the shortened paths into
 * PathInfo objects through IPathInfoProvider for the enabled check. Execute passes the shortened
 * strings straight to the command. No state is kept beyond the two injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginPilotStorageCommandController : IPilotStorageCommandController
    {
        private readonly ICommandsController _controller;
        private readonly IPathInfoProvider _pathInfoProvider;

        public PluginPilotStorageCommandController(ICommandsController controller, IPathInfoProvider pathInfoProvider)
        {
            _controller = controller;
            _pathInfoProvider = pathInfoProvider;
        }

        /// <summary>
        /// Returns false when the controller has no command for the id. An enum value with no
        /// mapping throws NotSupportedException from GetCommandId before any lookup happens.
        /// </summary>
        public bool CanExecute(PilotStorageCommand command, params string[] paths)
        {
            var commandId = GetCommandId(command);
            var innerCommand = _controller.GetCommandById(commandId);
            if (innerCommand == null)
                return false;
            // ToList runs GetPathInfo for every path immediately, so a path shorter than three
            // characters throws here rather than inside IsEnabled.
            var pathInfos = paths.Select(GetPathInfo).ToList();
            return innerCommand.IsEnabled(pathInfos);
        }

        public void Execute(PilotStorageCommand command, params string[] paths)
        {
            var commandId = GetCommandId(command);
            // Select is deferred, so the paths are shortened only when the command enumerates
            // relativePaths inside Invoke.
            var relativePaths = paths.Select(GetRelativePath);
            var cmd = _controller.GetCommandById(commandId);
            cmd.Invoke(relativePaths, null);
        }

        /// <summary>
        /// There is one case per supported enum value. Any other value, including an integer cast
        /// to the enum that lies outside it, reaches default and throws.
        /// </summary>
        private Guid GetCommandId(PilotStorageCommand command)
        {
            switch (command)
            {
                case PilotStorageCommand.Publish:
                    return CommandIds.Publish;
                case PilotStorageCommand.PublishAndCommit:
                    return CommandIds.PublishAndCommit;
                case PilotStorageCommand.AppendPublish:
                    return CommandIds.AppendPublish;
                case PilotStorageCommand.AppendPublishAndCommit:
                    return CommandIds.AppendPublishAndCommit;
                case PilotStorageCommand.Commit:
                    return CommandIds.Commit;
                case PilotStorageCommand.Discard:
                    return CommandIds.Discard;
                case PilotStorageCommand.Download:
                    return CommandIds.Download;
                case PilotStorageCommand.Freeze:
                    return CommandIds.Freeze;
                case PilotStorageCommand.GetLatestVersion:
                    return CommandIds.GetLatestVersion;
                case PilotStorageCommand.Lock:
                    return CommandIds.Lock;
                case PilotStorageCommand.Revert:
                    return CommandIds.Revert;
                case PilotStorageCommand.Subsribe:
                    return CommandIds.Subsribe;
                case PilotStorageCommand.Unsubscribe:
                    return CommandIds.Unsubscribe;
                case PilotStorageCommand.Unlock:
                    return CommandIds.Unlock;
                case PilotStorageCommand.Unmount:
                    return CommandIds.Unmount;
                case PilotStorageCommand.Unfreeze:
                    return CommandIds.Unfreeze;
                default:
                    throw new NotSupportedException($"{command} is not supported yet");
            }
        }

        public PathInfo GetPathInfo(string path)
        {
            var relativePath = GetRelativePath(path);
            return _pathInfoProvider.GetPathInfo(relativePath);
        }

        /// <summary>
        /// Drops the first three characters, so "C:\docs\a.txt" becomes "docs\a.txt". Remove throws
        /// ArgumentOutOfRangeException for strings shorter than three characters.
        /// </summary>
        private string GetRelativePath(string path)
        {
            return path.Remove(0,3);
        }

        public void Dispose()
        {
        }
    }
}
