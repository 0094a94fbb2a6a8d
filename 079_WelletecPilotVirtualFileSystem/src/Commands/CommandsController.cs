/*
 * Builds every storage command once, wiring them to the shared storage, dialog service, context
 * and dispatcher, and exposes each through a property. A mutable list of the interactive commands
 * backs lookup by id or by name. Invoke finds a command by id, records its name and arguments with
 * the dialog service, then runs it. Task and workflow attach commands are created on request from
 * the context's root types and registered into the same list, replacing any that share a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Commands.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.Client.Tools;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    public class CommandsController : ICommandsController, IExtensionCommandController
    {
        #region Private fields

        /// <summary>
        /// Kept after construction: storage for the task and workflow commands built later, the
        /// dialog service for recording invocations, and the context for the root task types.
        /// </summary>
        private readonly IPilotStorage _pilotStorage;
        private readonly IPilotStorageDialogService _dialogService;
        private readonly IContextWrapper _context;

        /// <summary>
        /// Reachable only through the DescriptionCommand property; it is not put in the lookup
        /// list.
        /// </summary>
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
        private readonly ShowAllPrintersCommand _showAllPrintersCommand;
        private readonly BuildContextMenuCommand _buildContextMenuCommand;

        private readonly LockCommand _lockCommand;
        private readonly UnlockCommand _unlockCommand;
        private readonly CopyLinkCommand _copyLinkCommand;

        /// <summary>
        /// Lookup list for GetCommandById, GetCommand and Invoke, changed later by RegisterCommand
        /// and UnregisterCommand. The description, publish-with-reason,
        /// publish-with-reason-and-commit and append-publish commands are not in it. They are
        /// reachable only through properties or the wrappers holding them, unless registered.
        /// </summary>
        private readonly List<IPilotStorageCommand> _interactiveCommands;
        private readonly FreezeCommand _freezeCommand;
        private readonly UnfreezeCommand _unfreezeCommand;
        private readonly PublishAndCommitCommand _publishAndCommitCommand;
        private readonly PublishWithReasonAndCommitCommand _publishWithReasonAndCommitCommand;
        private readonly AppendPublishAndCommitCommand _appendPublishAndCommitCommand;
        private readonly PublishCommand _publishCommand;
        private readonly PublishWithReasonCommand _publishWithReasonCommand;
        private readonly AppendPublishCommand _appendPublishCommand;
        private readonly UpdateFilesAttributesCommand _updateFilesAttributesCommand;
        private readonly ShowPropertiesCommand _showPropertiesCommand;
        private readonly ShowChatCommand _showChatCommand;
        private readonly ShowConnectionSettigsCommand _showConnectionSettigsCommand;
        private readonly QuitClientCommand _quitClientCommand;

        private readonly AttachToSimpleTaskSubMenuCommand _attachToSimpleTaskSubMenuCommand;
        private readonly AttachToWorkflowSubMenuCommand _attachToWorkflowSubMenuCommand;
        #endregion

        /// <summary>
        /// The extension menu filler and task templates provider go only to the context menu
        /// builder. supportExit goes only to the quit command, and authorisationRequest only to the
        /// connection settings command.
        /// </summary>
        public CommandsController(IPilotStorage pilotStorage,
            IPilotStorageDialogService dialogService,
            IContextWrapper context,
            IExtensionContextMenuFiller extensionContextMenuFiller,
            ISupportExit supportExit,
            IContextThreadDispatcher dispatcher,
            ITaskTemplatesProvider taskTemplatesProvider, 
            IAuthorisationRequest authorisationRequest)
        {
            _pilotStorage = pilotStorage;
            _dialogService = dialogService;
            _context = context;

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
            _showAllPrintersCommand = new ShowAllPrintersCommand(dispatcher);
            // Receives this while the constructor is still running, so every field assigned after
            // this line is still null at that moment.
            _buildContextMenuCommand = new BuildContextMenuCommand(pilotStorage, this, extensionContextMenuFiller, taskTemplatesProvider, context);
            _lockCommand = new LockCommand(pilotStorage, context, dispatcher);
            _unlockCommand = new UnlockCommand(pilotStorage, context, dispatcher);
            _copyLinkCommand = new CopyLinkCommand(pilotStorage);
            _freezeCommand = new FreezeCommand(pilotStorage);
            _unfreezeCommand = new UnfreezeCommand(pilotStorage);
            _publishCommand = new PublishCommand(pilotStorage);
            _publishWithReasonCommand = new PublishWithReasonCommand(pilotStorage);
            _appendPublishCommand = new AppendPublishCommand(pilotStorage);
            _updateFilesAttributesCommand = new UpdateFilesAttributesCommand(pilotStorage, context);

            // These wrappers take the already built commit and publish instances, so they must be
            // created after them; moving them earlier would pass null. All three share the same
            // CommitCommand.
            _publishAndCommitCommand = new PublishAndCommitCommand(_commitCommand, _publishCommand, pilotStorage);
            _publishWithReasonAndCommitCommand = new PublishWithReasonAndCommitCommand(_commitCommand, _publishWithReasonCommand, pilotStorage);
            _appendPublishAndCommitCommand = new AppendPublishAndCommitCommand(_commitCommand, _appendPublishCommand, pilotStorage);
            _showPropertiesCommand = new ShowPropertiesCommand(pilotStorage);
            _showChatCommand = new ShowChatCommand(pilotStorage);
            _showConnectionSettigsCommand = new ShowConnectionSettigsCommand(authorisationRequest);
            _attachToSimpleTaskSubMenuCommand = new AttachToSimpleTaskSubMenuCommand(pilotStorage, context);
            _attachToWorkflowSubMenuCommand = new AttachToWorkflowSubMenuCommand(pilotStorage, context);
            _quitClientCommand = new QuitClientCommand(supportExit);
            // Lookups take the first match, so order matters only when two entries share an id or
            // a name. The CollectGarbageCommand is created inline and held only by this list.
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
                _showConnectionSettigsCommand,
                _quitClientCommand,
                new CollectGarbageCommand()
            }; 
        }

        /// <summary>
        /// Each property returns the instance built in the constructor, so repeated reads yield the
        /// same object.
        /// </summary>
        public IPilotStorageCommand UpdateFilesAttributeCommand
        {
            get { return _updateFilesAttributesCommand;}
        }

        public IPilotStorageCommand PublishCommand
        {
            get { return _publishCommand; }
        }

        public IPilotStorageCommand PublishWithReasonCommand
        {
            get { return _publishWithReasonCommand; }
        }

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

        public IPilotStorageCommand ShowConnectionSettigsCommand
        {
            get { return _showConnectionSettigsCommand; }
        }

        public IPilotStorageCommand QuitCommand
        {
            get { return _quitClientCommand; }
        }

        /// <summary>
        /// Linear search. It returns null when no entry has the id, which includes ids of task or
        /// workflow commands already replaced by a later registration.
        /// </summary>
        public IPilotStorageCommand GetCommandById(Guid commandId)
        {
            return _interactiveCommands.FirstOrDefault(x=> x.CommandId == commandId);
        }

        /// <summary>
        /// Each call builds new commands, one per root task type, and registers them. Registration
        /// replaces by name and each new command draws a new Guid, so ids from an earlier call stop
        /// resolving. Example: two calls with types A and B leave two task commands in the list,
        /// both carrying the second call's ids.
        /// </summary>
        public IEnumerable<IPilotStorageCommand> GetTaskCommands()
        {
            var result = new List<IPilotStorageCommand>();

            foreach (var rootTaskType in _context.TaskTypesService.RootTaskTypes)
            {
                var command = new AttachToSimpleTaskCommand(rootTaskType, _pilotStorage);
                RegisterCommand(command);
                result.Add(command);
            }

            return result;
        }

        /// <summary>
        /// Works like GetTaskCommands over the root workflow types; the result lists every created
        /// command even when two types share a Name and only the later stays registered.
        /// </summary>
        public IEnumerable<IPilotStorageCommand> GetWorkflowCommands()
        {
            var result = new List<IPilotStorageCommand>();

            foreach (var rootTaskType in _context.TaskTypesService.RootWorkflowTypes)
            {
                var command = new AttachToWorkflowCommand(rootTaskType, _pilotStorage);
                RegisterCommand(command);
                result.Add(command);
            }

            return result;
        }


        public byte[] Invoke(Guid commandId, IEnumerable<string> filePaths, string extraArgs)
        {
            var command = GetCommandById(commandId);

            // An unknown id throws instead of returning null, so callers get no silent no-op.
            if (command == null)
                throw new InvalidOperationException(String.Format("Command {0} is not registered", commandId));

            // The record is written before the command runs, so it exists even if the command
            // throws. A command named N with extraArgs x gives N:x, and a null extraArgs gives N:
            // with nothing after the colon.
            _dialogService.SetLastPipeCommand(command.CommandName + ":" + extraArgs);
            // Passes back whatever the command returns; the attach and publish commands shown here
            // all return null.
            return command.Invoke(filePaths, extraArgs);
        }

        public IPilotStorageCommand GetCommand(string commandName)
        {
            // Matches by exact, case-sensitive string equality, and the first match wins.
            return _interactiveCommands.FirstOrDefault(c=> c.CommandName == commandName);
        }

        public void RegisterCommand(IPilotStorageCommand command)
        {
            // Replacement is by name, not by id. A command with the same name is removed even if
            // its id differs, and the new one is appended at the end of the list.
            var oldCommand = GetCommand(command.CommandName);
            if (oldCommand != null)
                _interactiveCommands.Remove(oldCommand);
            _interactiveCommands.Add(command);
        }

        public void UnregisterCommand(IPilotStorageCommand command)
        {
            // List.Remove deletes the first element equal to the argument and does nothing when
            // none matches.
            _interactiveCommands.Remove(command);
        }
        

    }
}
