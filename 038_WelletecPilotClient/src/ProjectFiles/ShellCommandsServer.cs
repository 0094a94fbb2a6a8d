/*
 * Receives one-way commands from the shell extension over a named pipe and sends each one to
 * project storage or to a dialog. Each message is one command byte followed by an argument string
 * of paths separated by ">". Each path is mapped to a virtual path before the matching call. The
 * class also sends one command itself: SendShowRecycleBinCommand writes a recycle bin request to
 * the command pipe of another client name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Welletec.Pilot.Client.ProjectFiles.Tools;
using Welletec.Pilot.ShellExtensions;
using log4net;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class ShellCommandsServer : ShellServer
    {
        private readonly IDialogService _dialogService;

        public ShellCommandsServer(IPilotStorage pilotStorage, IDialogService dialogService, string serverName)
            : base(pilotStorage, serverName)
        {
            _dialogService = dialogService;
        }

        /// <summary>
        /// Connects with a 10 ms timeout, then writes the ShowRecycleBin byte and an empty Guid as
        /// the argument string; the receiver ignores that argument for this command. Any failure,
        /// including no server listening, is logged and never reaches the caller.
        /// </summary>
        public static void SendShowRecycleBinCommand(string clientName)
        {
            try
            {
                var serverAddress = ShellClientConstants.BuildServerAddress("PilotCommandPipe", clientName);
                using (var pipeClient = new NamedPipeClientStream(".", serverAddress, PipeDirection.Out))
                {
                    pipeClient.Connect(10);
                    pipeClient.WriteByte((byte)ShellClientCommands.ShowRecycleBin);
                    pipeClient.WriteString(Guid.Empty.ToString());
                    pipeClient.Flush();
                    // Blocks until the server has read the written bytes, before the stream is
                    // closed.
                    pipeClient.WaitForPipeDrain();
                    pipeClient.Close();
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetLogger(typeof(ShellCommandsServer));
                logger.Error("SendShowRecycleBinCommand()", ex);
            }
        }

        protected override NamedPipeServerStream CreateStream()
        {
            // Input only: unlike ShellInfoServer, this server never writes a reply.
            return new NamedPipeServerStream(_serverAddress, PipeDirection.In);
        }

        protected override void Communicate(NamedPipeServerStream pipeServer)
        {
            var command = pipeServer.ReadByte();
            // ReadByte gives -1 when the client closed the pipe before sending a command.
            if (command == -1)
                throw new IOException("Communicate");

            var arguments = pipeServer.ReadString();
            ExecuteCommand(Convert.ToByte(command), arguments);
        }

        private void ExecuteCommand(byte command, string arguments)
        {
            var clientCommand = (ShellClientCommands)command;
            // A null or empty argument string gives an empty list. Otherwise "a>b" becomes two
            // virtual paths, and an empty segment, as in "a>", still goes through GetVirtualPath.
            var filesList = string.IsNullOrEmpty(arguments) ?
                new List<string>() :
                arguments.Split(new[] { ">" }, StringSplitOptions.None).Select(x => GetVirtualPath(x)).ToList();

            switch (clientCommand)
            {
                case ShellClientCommands.Commit:
                    _pilotStorage.CommitEditedFiles(filesList);
                    break;
                case ShellClientCommands.Discard:
                    _pilotStorage.DiscardFiles(filesList);
                    break;
                case ShellClientCommands.Download:
                    _pilotStorage.DownloadFiles(filesList);
                    break;
                case ShellClientCommands.GetLatestVersion:
                    _pilotStorage.GetLatestVersion(filesList);
                    break;
                case ShellClientCommands.Revert:
                    _pilotStorage.RevertEditedFiles(filesList);
                    break;
                case ShellClientCommands.ShowSharingSettings:
                    _pilotStorage.ShowSharingSettingsDialog(filesList);
                    break;
                case ShellClientCommands.ShowHistory:
                    _pilotStorage.ShowHistoryDialog(filesList);
                    break;
                case ShellClientCommands.Unmount:
                    _pilotStorage.UnmountProjectFiles(filesList);
                    break;
                case ShellClientCommands.ShowRecycleBin:
                    _dialogService.ShowRecycleBinDialog();
                    break;
                case ShellClientCommands.Subscribe:
                    _pilotStorage.Subscribe(filesList);
                    break;
                case ShellClientCommands.Unsubscribe:
                    _pilotStorage.Unsubscribe(filesList);
                    break;
                case ShellClientCommands.ShowProjectsExplorer:
                    _dialogService.ShowProjectsExplorer(filesList);
                    break;
                default:
                    // A byte that names none of these commands throws, and the exception leaves
                    // Communicate.
                    throw new NotSupportedException("Unknown shell command");
            }
        }
    }
}
