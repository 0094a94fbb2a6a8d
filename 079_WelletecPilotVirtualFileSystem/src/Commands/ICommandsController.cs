/*
 * A registry of storage commands. Each built-in command is exposed as its own property, and the
 * inherited members register, unregister and find extension commands by name. Callers can also
 * resolve a command by its Guid, run it by id against a set of file paths, and fetch the groups of
 * commands offered for tasks and for workflows.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.Commands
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
        /// Runs the command identified by commandId against filePaths. The byte array is whatever
        /// that command's Invoke returns, which is null for UnsubscribeCommand,
        /// UpdateFilesAttributesCommand and ShowConnectionSettigsCommand.
        /// </summary>
        byte[] Invoke(Guid commandId, IEnumerable<string> filePaths, string extraArgs);

        /// <summary>
        /// Looks a command up by the Guid it reports as CommandId, whereas the base interface's
        /// GetCommand looks it up by CommandName.
        /// </summary>
        IPilotStorageCommand GetCommandById(Guid commandId);

        IEnumerable<IPilotStorageCommand> GetTaskCommands();

        IEnumerable<IPilotStorageCommand> GetWorkflowCommands();
        
        IPilotStorageCommand ShowConnectionSettigsCommand { get; }
        IPilotStorageCommand QuitCommand { get; }
    }
}
