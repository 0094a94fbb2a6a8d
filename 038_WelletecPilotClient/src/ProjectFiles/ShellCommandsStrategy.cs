/*
 * Receives one shell command per call from a named pipe and carries it out on the pilot storage or
 * the dialog services, and also offers a static sender for the same message layout. Communicate
 * reads a command byte and up to two strings, and ExecuteCommand turns the first string into
 * virtual paths and dispatches on the command. ShowObject handles the one command that uses the
 * second string instead. Nothing is written back to the pipe, in line with IsInOut returning
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Welletec.Pilot.Client.PilotUrlHandler;
using Welletec.Pilot.ShellExtensions;
using log4net;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class ShellCommandsStrategy : IShellServerCommunicateStrategy
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly string _serverName;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShellCommandsStrategy));

        public ShellCommandsStrategy(IContextWrapper context, IDialogService dialogService, string serverName)
        {
            _context = context;
            _dialogService = dialogService;
            _serverName = serverName;
        }

        public string ServerName
        {
            get { return _serverName; }
        }

        public bool IsInOut
        {
            get { return false; }
        }

        /// <summary>
        /// A -1 from ReadByte means the stream ended, so an IOException is raised instead of
        /// dispatching anything.
        /// </summary>
        public void Communicate(IPilotStorage pilotStorage, NamedPipeServerStream pipeServer)
        {
            var command = pipeServer.ReadByte();
            if (command == -1) throw new IOException("pipe is closed");

            var args = pipeServer.ReadString();
            string extraArgs = "";
            // A failed read of the extra string is swallowed and leaves it empty, so a sender that
            // writes only one string is still handled.
            try
            {
                extraArgs = pipeServer.ReadString();
            }
            catch { }
            ExecuteCommand(Convert.ToByte(command), args, extraArgs, pilotStorage);
        }

        private void ExecuteCommand(byte command, string arguments,string extraArgs, IPilotStorage pilotStorage)
        {
            var shellClientCommand = (ShellClientCommands)command;

            
            // Segments are split on ">" with empty entries kept, and each loses its first two
            // characters: "a1doc.txt>b2img.png" gives ["doc.txt", "img.png"], and null or empty
            // gives an empty list. This runs before the switch, even for commands that ignore
            // paths, so a segment shorter than two characters throws here.
            List<string> paths = string.IsNullOrEmpty(arguments) ? new List<string>() : arguments.Split(new[] { ">" }, StringSplitOptions.None).Select(x => GetVirtualPath(x)).ToList();


            switch (shellClientCommand)
            {
                case ShellClientCommands.Commit:
                    pilotStorage.CommitEditedFiles(paths);
                    break;
                case ShellClientCommands.Discard:
                    pilotStorage.DiscardFiles(paths);
                    break;
                case ShellClientCommands.Download:
                    pilotStorage.DownloadFiles(paths);
                    break;
                case ShellClientCommands.GetLatestVersion:
                    pilotStorage.GetLatestVersion(paths);
                    break;
                case ShellClientCommands.Revert:
                    pilotStorage.RevertEditedFiles(paths);
                    break;
                case ShellClientCommands.ShowSharingSettings:
                    pilotStorage.ShowSharingSettingsDialog(paths);
                    break;
                case ShellClientCommands.ShowHistory:
                    pilotStorage.ShowHistoryDialog(paths);
                    break;
                case ShellClientCommands.Unmount:
                    pilotStorage.UnmountProjectFiles(paths);
                    break;
                case ShellClientCommands.ShowRecycleBin:
                    _dialogService.ShowRecycleBinDialog();
                    break;
                case ShellClientCommands.ShowDocument:
                    ShowObject(extraArgs);
                    break;
                case ShellClientCommands.Subscribe:
                    pilotStorage.Subscribe(paths);
                    break;
                case ShellClientCommands.Unsubscribe:
                    pilotStorage.Unsubscribe(paths);
                    break;
                case ShellClientCommands.ShowProjectsExplorer:
                    _dialogService.ShowProjectsExplorer(paths);
                    break;
                // Unrecognised command bytes surface to the caller of Communicate as
                // NotSupportedException.
                default:
                    throw new NotSupportedException("Unknown shell command");
            }
        }

        /// <summary>
        /// The extra argument is split on '/' and given to the URI handler, and nothing is shown
        /// when no navigation target comes back.
        /// </summary>
        private void ShowObject(string argsString)
        {
            var nt = CustomPilotUriHandler.GetNavigationTargetFromUri(argsString.Split(new []{'/'}));
            if (nt != null)
                _context.GetNavigationProvider().ShowObject(nt);
        }

        /// <summary>
        /// Writes the command byte, a fixed GUID string, then args, the two-string order
        /// Communicate reads. Every failure, including no server answering within the 10 ms connect
        /// timeout, is only logged, so callers never see an error.
        /// </summary>
        public static void SendCommand(string clientName, ShellClientCommands command, string args)
        {
            try
            {
                string serverName = ShellClientConstants.BuildServerAddress("PilotCommandPipe", clientName);
                using (var pipeClient = new NamedPipeClientStream(".", serverName, PipeDirection.Out))
                {
                    pipeClient.Connect(10);
                    pipeClient.WriteByte((byte)command);
                    pipeClient.WriteString(Guid.Empty.ToString());
                    pipeClient.WriteString(args);
                    pipeClient.Flush();
                    // Blocks until the server has read all written bytes before the pipe is
                    // closed.
                    pipeClient.WaitForPipeDrain();
                    pipeClient.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SendCommand()", ex);
            }
        }

        /// <summary>
        /// The input must be at least two characters long, or Substring throws.
        /// </summary>
        private string GetVirtualPath(string path)
        {
            return path.Substring(2);
        }
    }
}
