/*
 * Contract for a controller that exposes storage commands for virtual file system objects as named
 * properties, and runs a command chosen by id over a list of file paths. Each property returns an
 * IPilotStorageCommand. Invoke takes the same paths and extra arguments that a command's own
 * Invoke receives.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    /// <summary>
    /// Контроллер команд для объектов виртуальной файловой системы
    /// </summary>
    public interface ICommandsController : IExtensionCommandController
    {
        /// <summary>
        /// Commit, publish, and the combined publish-and-commit are separate commands.
        /// PublishController builds its own combination from a CommitCommand and a PublishCommand
        /// over the same storage.
        /// </summary>
        IPilotStorageCommand CommitCommand { get; }
        IPilotStorageCommand PublishAndCommitCommand { get; }
        IPilotStorageCommand PublishCommand { get; }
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
        IPilotStorageCommand AttachToCommand { get; }
        IPilotStorageCommand AttachToTaskCommand { get; }
        IPilotStorageCommand AttachToReviewTaskCommand { get; }
        IPilotStorageCommand AttachToTaskFromTemplateCommand { get; }
        IPilotStorageCommand CopyLinkCommand { get; }
        IPilotStorageCommand FreezeCommand { get; }
        IPilotStorageCommand UnfreezeCommand { get; }
        IPilotStorageCommand ShowPropertiesCommand { get; }

        /// <summary>
        /// Выполнить команду с заданным идентификатором для списка объектов
        /// </summary>
        byte[] Invoke(Guid commandId, IEnumerable<string> filePaths, string extraArgs);
    }
}
