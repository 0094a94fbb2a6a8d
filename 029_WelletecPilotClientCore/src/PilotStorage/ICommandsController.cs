/*
 * Registry and entry point for storage commands. A fixed set of commands is exposed as properties,
 * and further commands are added or removed through IExtensionCommandController. Callers find a
 * command by Guid with GetCommandById or by name with GetCommand, and Invoke runs one by id over
 * file paths with an extra argument string, returning raw bytes. Task and workflow commands are
 * listed through their own methods.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.PilotStorage
{
    public interface ICommandsController : IExtensionCommandController
    {
        IPilotStorageCommand CommitCommand { get; }
        IPilotStorageCommand PublishAndCommitCommand { get; }
        IPilotStorageCommand AppendPublishAndCommitCommand { get; }
        IPilotStorageCommand UpdateFilesAttributeCommand { get; }
        IPilotStorageCommand PublishCommand { get; }
        IPilotStorageCommand PublishWithReasonAndCommitCommand { get; }

        IPilotStorageCommand DescriptionCommand { get; }
        IPilotStorageCommand DiscardCommand { get; }
        IPilotStorageCommand DownloadCommand { get; }
        IPilotStorageCommand GetLatestVersionCommand { get; }
        IPilotStorageCommand RevertCommand { get; }
        IPilotStorageCommand SharingSettingsCommand { get; }
        IPilotStorageCommand ShowHistoryCommand { get; }
        IPilotStorageCommand ShowProjectsExplorerCommand { get; }
        IPilotStorageCommand ShowRecycleBinCommand { get; }
        IPilotStorageCommand SubscribeCommand { get; }
        IPilotStorageCommand UnmountCommand { get; }
        IPilotStorageCommand UnsubscribeCommand { get; }

        IPilotStorageCommand BuildContextMenuCommand { get; }

        IPilotStorageCommand LockCommand { get; }
        IPilotStorageCommand UnlockCommand { get; }

        IPilotStorageCommand AttachToSimpleTaskSubMenuCommand { get; }
        IPilotStorageCommand AttachToWorkflowSubMenuCommand { get; }

        IPilotStorageCommand CopyLinkCommand { get; }

        IPilotStorageCommand FreezeCommand { get; }
        IPilotStorageCommand UnfreezeCommand { get; }
        
        IPilotStorageCommand ShowPropertiesCommand { get; }

        IPilotStorageCommand ShowChatCommand { get; }
        /// <summary>
        /// This mirrors IPilotStorageCommand.Invoke over path strings, but it takes the command's
        /// Guid instead of an instance, so the caller does not need to hold the command.
        /// </summary>
        byte[] Invoke(Guid commandId, IEnumerable<string> filePaths, string extraArgs);
        IPilotStorageCommand GetCommandById(Guid commandId);
        IEnumerable<IPilotStorageCommand> GetTaskCommands();
        IEnumerable<IPilotStorageCommand> GetWorkflowCommands();
    }

    /// <summary>
    /// Registration and removal work on a command instance, but lookup here is by name only. Lookup
    /// by Guid lives in ICommandsController, and both keys come from IPilotStorageCommand.
    /// </summary>
    public interface IExtensionCommandController
    {
        void RegisterCommand(IPilotStorageCommand command);
        void UnregisterCommand(IPilotStorageCommand command);
        IPilotStorageCommand GetCommand(string commandName);
    }
}
