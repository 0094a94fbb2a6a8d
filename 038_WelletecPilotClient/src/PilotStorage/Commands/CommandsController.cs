/*
 * Creates every storage command once, wiring each to the shared storage, dialog, context and
 * dispatcher services, and serves them to callers by property, by id or by name. Most commands are
 * collected in _interactiveCommands, which is the only list that GetCommandById, GetCommand and
 * Invoke search. Invoke records the command on the dialog service before running it. Task and
 * workflow attach commands are created on demand, one per root type, and added to the same list
 * through RegisterCommand, which replaces any entry with the same CommandName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    public class CommandsController : ICommandsController, IExtensionCommandController
    {
        private readonly IPilotStorage _pilotStorage;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly ITaskTemplatesProvider _taskTemplatesProvider;

        private readonly DescriptionNonInteractive _descriptionCommand;
        private readonly CommitCommand _commitCommand;
        private readonly DiscardCommand _discardCommand;
        private readonly DownloadCommand _downloadCommand;
        private readonly GetLatestVersionCommand _getLatestVersionCommand;
        private readonly RevertCommand _revertCommand;
        private readonly SharingSettingsCommand _sharingSettingsCommand;
        private readonly ShowHistoryCommand _showHistoryCommand;
        private readonly ShowProjectsExplorerCommand _showProjectsExplorerCommand;
        private readonly SubscribeCommand _subscribeCommand;
        private readonly UnsubscribeCommand _unsubscribeCommand;
        private readonly UnmountCommand _unmountCommand;
        private readonly ShowRecycleBinCommand _showRecycleBinCommand;
        private readonly ShowDocumentCommand _showDocumentCommand;
        private readonly Commands.ShowAllPrintersCommand _showAllPrintersCommand;
        private readonly BuildContextMenuCommand _buildContextMenuCommand;
        private readonly LockCommand _lockCommand;
        private readonly UnlockCommand _unlockCommand;
        private readonly CopyLinkCommand _copyLinkCommand;

        /// <summary>
        /// Lookup table for GetCommandById, GetCommand and Invoke. Commands are found by linear
        /// search and the first match wins, so list order matters when two entries share an id. The
        /// description, publish-with-reason, publish-with-reason-and-commit and append-publish
        /// commands are not in this list and are reachable only through their properties.
        /// </summary>
        private readonly List<IPilotStorageCommand> _interactiveCommands;
        private readonly Commands.FreezeCommand _freezeCommand;
        private readonly Commands.UnfreezeCommand _unfreezeCommand;
        private readonly Commands.PublishAndCommitCommand _publishAndCommitCommand;
        private readonly Commands.PublishWithReasonAndCommitCommand _publishWithReasonAndCommitCommand;
        private readonly Commands.AppendPublishAndCommitCommand _appendPublishAndCommitCommand;
        private readonly Commands.PublishCommand _publishCommand;
        private readonly Commands.PublishWithReasonCommand _publishWithReasonCommand;
        private readonly Commands.AppendPublishCommand _appendPublishCommand;
        private readonly Commands.UpdateFilesAttributesCommand _updateFilesAttributesCommand;
        private readonly Commands.ShowPropertiesCommand _showPropertiesCommand;
        private readonly Commands.ShowChatCommand _showChatCommand;
        private readonly Commands.AttachToSimpleTaskSubMenuCommand _attachToSimpleTaskSubMenuCommand;
        private readonly Commands.AttachToWorkflowSubMenuCommand _attachToWorkflowSubMenuCommand;


        public CommandsController(IPilotStorage pilotStorage, IDialogService dialogService, IContextWrapper context,
                                  IExtensionsObserver extensionsObserver, Tools.ISupportExit supportExit, IContextThreadDispatcher dispatcher, 
                                  ITaskTemplatesProvider taskTemplatesProvider)
        {
            _pilotStorage = pilotStorage;
            _dialogService = dialogService;
            _context = context;
            _taskTemplatesProvider = taskTemplatesProvider;

            _descriptionCommand = new DescriptionNonInteractive();

            _commitCommand = new CommitCommand(pilotStorage);
            _discardCommand = new DiscardCommand(pilotStorage);
            _downloadCommand = new DownloadCommand(pilotStorage);
            _getLatestVersionCommand = new GetLatestVersionCommand(pilotStorage);
            _revertCommand = new RevertCommand(pilotStorage);
            _sharingSettingsCommand = new SharingSettingsCommand(pilotStorage);
            _showHistoryCommand = new ShowHistoryCommand(pilotStorage);
            _showProjectsExplorerCommand = new ShowProjectsExplorerCommand(dialogService, pilotStorage);
            _subscribeCommand = new SubscribeCommand(pilotStorage);
            _unsubscribeCommand = new UnsubscribeCommand(pilotStorage);
            _unmountCommand = new UnmountCommand(pilotStorage);
            _showRecycleBinCommand = new ShowRecycleBinCommand(dialogService);
            _showDocumentCommand = new ShowDocumentCommand(context, dispatcher);
            _showAllPrintersCommand = new Commands.ShowAllPrintersCommand(context, dispatcher);
            // Receives this controller as a dependency, and is created before _interactiveCommands
            // is assigned below.
            _buildContextMenuCommand = new BuildContextMenuCommand(pilotStorage, this, extensionsObserver, taskTemplatesProvider, dispatcher, context);
            _lockCommand = new LockCommand(pilotStorage, context, dispatcher);
            _unlockCommand = new UnlockCommand(pilotStorage, context, dispatcher);
            _copyLinkCommand = new CopyLinkCommand(pilotStorage);
            _freezeCommand = new Commands.FreezeCommand(pilotStorage);
            _unfreezeCommand = new Commands.UnfreezeCommand(pilotStorage);
            _publishCommand = new Commands.PublishCommand(pilotStorage);
            _publishWithReasonCommand = new Commands.PublishWithReasonCommand(pilotStorage);
            _appendPublishCommand = new Commands.AppendPublishCommand(pilotStorage);
            _updateFilesAttributesCommand = new Commands.UpdateFilesAttributesCommand(pilotStorage, context);

            // The combined publish-and-commit commands wrap the same commit and publish instances
            // created above, so those must exist first; reordering these lines would pass null
            // into the composites.
            _publishAndCommitCommand = new Commands.PublishAndCommitCommand(_commitCommand, _publishCommand, pilotStorage);
            _publishWithReasonAndCommitCommand = new Commands.PublishWithReasonAndCommitCommand(_commitCommand, _publishWithReasonCommand, pilotStorage);
            _appendPublishAndCommitCommand = new Commands.AppendPublishAndCommitCommand(_commitCommand, _appendPublishCommand, pilotStorage);
            _showPropertiesCommand = new Commands.ShowPropertiesCommand(pilotStorage);
            _showChatCommand = new Commands.ShowChatCommand(pilotStorage);
            _attachToSimpleTaskSubMenuCommand = new Commands.AttachToSimpleTaskSubMenuCommand(pilotStorage, context);
            _attachToWorkflowSubMenuCommand = new Commands.AttachToWorkflowSubMenuCommand(pilotStorage, context);

            // Commands placed here can be invoked by id through Invoke. Quit and
            // garbage-collection commands exist only in this list and have no field or property.
            _interactiveCommands = new List<IPilotStorageCommand>
                                       {
                                           _buildContextMenuCommand,
                                           _commitCommand,
                                           _publishAndCommitCommand,
                                           _appendPublishAndCommitCommand,
                                           _publishCommand,
                                           _discardCommand,
                                           _downloadCommand,
                                           _getLatestVersionCommand,
                                           _revertCommand,
                                           _sharingSettingsCommand,
                                           _showChatCommand,
                                           _showHistoryCommand,
                                           _showProjectsExplorerCommand,
                                           _subscribeCommand,
                                           _unsubscribeCommand,
                                           _unmountCommand,
                                           _showRecycleBinCommand,
                                           _showDocumentCommand,
                                           _showAllPrintersCommand,
                                           _lockCommand,
                                           _unlockCommand,
                                           _attachToSimpleTaskSubMenuCommand,
                                           _attachToWorkflowSubMenuCommand,
                                           _copyLinkCommand,
                                           _freezeCommand,
                                           _unfreezeCommand,
                                           _showPropertiesCommand,
                                           _updateFilesAttributesCommand,
                                           new Commands.QuitClientCommand(supportExit),
                                           new Commands.CollectGarbageCommand()
                                       };
        }

        public IPilotStorageCommand UpdateFilesAttributeCommand
        {
            get { return _updateFilesAttributesCommand; }
        }

        public IPilotStorageCommand PublishCommand
        {
            get { return _publishCommand; }
        }

        public IPilotStorageCommand PublishWithReasonCommand
        {
            get { return _publishWithReasonCommand; }
        }

        /// <summary>
        /// Not in _interactiveCommands, so GetCommandById and Invoke cannot reach this command.
        /// </summary>
        public IPilotStorageCommand DescriptionCommand
        {
            get { return _descriptionCommand; }
        }

        public IPilotStorageCommand CommitCommand
        {
            get { return _commitCommand; }
        }

        public IPilotStorageCommand DiscardCommand
        {
            get { return _discardCommand; }
        }

        public IPilotStorageCommand DownloadCommand
        {
            get { return _downloadCommand; }
        }

        public IPilotStorageCommand GetLatestVersionCommand
        {
            get { return _getLatestVersionCommand; }
        }

        public IPilotStorageCommand RevertCommand
        {
            get { return _revertCommand; }
        }

        public IPilotStorageCommand SharingSettingsCommand
        {
            get { return _sharingSettingsCommand; }
        }

        public IPilotStorageCommand ShowHistoryCommand
        {
            get { return _showHistoryCommand; }
        }

        public IPilotStorageCommand ShowProjectsExplorerCommand
        {
            get { return _showProjectsExplorerCommand; }
        }

        public IPilotStorageCommand SubscribeCommand
        {
            get { return _subscribeCommand; }
        }

        public IPilotStorageCommand UnsubscribeCommand
        {
            get { return _unsubscribeCommand; }
        }

        public IPilotStorageCommand UnmountCommand
        {
            get { return _unmountCommand; }
        }

        public IPilotStorageCommand ShowRecycleBinCommand
        {
            get { return _showRecycleBinCommand; }
        }

        public IPilotStorageCommand BuildContextMenuCommand
        {
            get { return _buildContextMenuCommand; }
        }

        public IPilotStorageCommand LockCommand
        {
            get { return _lockCommand; }
        }

        public IPilotStorageCommand UnlockCommand
        {
            get { return _unlockCommand; }
        }

        public IPilotStorageCommand AttachToSimpleTaskSubMenuCommand
        {
            get { return _attachToSimpleTaskSubMenuCommand; }
        }

        public IPilotStorageCommand AttachToWorkflowSubMenuCommand
        {
            get { return _attachToWorkflowSubMenuCommand; }
        }

        public IPilotStorageCommand CopyLinkCommand
        {
            get { return _copyLinkCommand; }
        }

        public IPilotStorageCommand FreezeCommand
        {
            get { return _freezeCommand; }
        }

        public IPilotStorageCommand UnfreezeCommand
        {
            get { return _unfreezeCommand; }
        }

        public IPilotStorageCommand PublishAndCommitCommand
        {
            get { return _publishAndCommitCommand; }
        }

        public IPilotStorageCommand PublishWithReasonAndCommitCommand
        {
            get { return _publishWithReasonAndCommitCommand; }
        }

        public IPilotStorageCommand AppendPublishAndCommitCommand
        {
            get { return _appendPublishAndCommitCommand; }
        }

        public IPilotStorageCommand ShowPropertiesCommand
        {
            get { return _showPropertiesCommand; }
        }

        public IPilotStorageCommand ShowChatCommand
        {
            get { return _showChatCommand; }
        }

        /// <summary>
        /// Returns null when no command in the list has this id. Invoke turns that null into an
        /// exception.
        /// </summary>
        public IPilotStorageCommand GetCommandById(Guid commandId)
        {
            return _interactiveCommands.FirstOrDefault(x => x.CommandId == commandId);
        }

        /// <summary>
        /// Each call builds new AttachToSimpleTaskCommand instances, one per root task type, and
        /// registers each so Invoke can reach it by id. Calling again replaces earlier entries
        /// whose CommandName matches and appends the new ones.
        /// </summary>
        public IEnumerable<IPilotStorageCommand> GetTaskCommands()
        {
            var res = new List<IPilotStorageCommand>();
            foreach (INType rootTaskType in _context.TaskTypesService.RootTaskTypes)
            {
                Commands.AttachToSimpleTaskCommand command = new Commands.AttachToSimpleTaskCommand(rootTaskType, _pilotStorage);
                RegisterCommand(command);
                res.Add(command);
            }
            return res;
        }

        /// <summary>
        /// Same pattern as GetTaskCommands, but over root workflow types: each new
        /// AttachToWorkflowCommand is registered and also returned to the caller.
        /// </summary>
        public IEnumerable<IPilotStorageCommand> GetWorkflowCommands()
        {
            var res = new List<IPilotStorageCommand>();

            foreach (INType rootWorkflowType in _context.TaskTypesService.RootWorkflowTypes)
            {
                Commands.AttachToWorkflowCommand command = new Commands.AttachToWorkflowCommand(rootWorkflowType, _pilotStorage);
                RegisterCommand(command);
                res.Add(command);
            }
            return res;
        }

        /// <summary>
        /// Throws InvalidOperationException for an id that is not in the list.
        /// </summary>
        public byte[] Invoke(Guid commandId, IEnumerable<string> filePaths, string extraArgs)
        {
            var command = GetCommandById(commandId);
            if (command == null)
                throw new InvalidOperationException($"Command {commandId} is not registered");

            // Records the command as name plus ':' plus extraArgs before running it. For a command
            // named Foo with extraArgs "a", the stored text is "Foo:a". A null extraArgs
            // concatenates as empty, giving "Foo:".
            _dialogService.SetLastPipeCommand(command.CommandName + ":" + extraArgs);

            return command.Invoke(filePaths, extraArgs);
        }

        public IPilotStorageCommand GetCommand(string commandName)
        {
            return _interactiveCommands.FirstOrDefault(c => c.CommandName == commandName);
        }

        /// <summary>
        /// Keyed by CommandName, not CommandId. An existing command with the same name is removed,
        /// and only the first such match is removed. The new command is then appended at the end of
        /// the list.
        /// </summary>
        public void RegisterCommand(IPilotStorageCommand command)
        {
            var exc = GetCommand(command.CommandName);
            if (exc != null)
            {
                _interactiveCommands.Remove(exc);
            }

            _interactiveCommands.Add(command);
        }

        /// <summary>
        /// List.Remove uses Equals, which is reference identity unless the command type overrides
        /// it. Removing a command that is not present does nothing.
        /// </summary>
        public void UnregisterCommand(IPilotStorageCommand command)
        {
            _interactiveCommands.Remove(command);
        }
    }
}
