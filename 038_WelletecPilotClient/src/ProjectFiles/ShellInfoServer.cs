/*
 * Answers one-byte queries from the shell extension over a two-way named pipe. The client sends a
 * command byte and a path string. The server computes a one-byte result from project storage,
 * writes it back, then waits until the client has read it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Welletec.Pilot.ShellExtensions;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class ShellInfoServer : ShellServer
    {
        public ShellInfoServer(IPilotStorage pilotStorage, string serverName) : base(pilotStorage, serverName) { }

        protected override NamedPipeServerStream CreateStream()
        {
            return new NamedPipeServerStream(_serverAddress, PipeDirection.InOut);
        }

        protected override void Communicate(NamedPipeServerStream pipeServer)
        {
            var command = pipeServer.ReadByte();
            if (command == -1)
                throw new IOException();

            var path = pipeServer.ReadString();

            var result = ProvideInfo(Convert.ToByte(command), path);

            pipeServer.WriteByte(result);
            pipeServer.WaitForPipeDrain();
        }

        /// <summary>
        /// Every answer fits in a byte: the icon state cast from storage, or 1/0 for yes/no. A
        /// storage error is logged and answered with 0, so the client still gets a reply. Only an
        /// unknown command throws.
        /// </summary>
        private byte ProvideInfo(byte command, string arguments)
        {
            var infoCommand = (ShellClientCommands)command;
            // The whole argument string is mapped here even for GetSubscribers, which splits it on
            // ">" and maps each part itself.
            var virtualPath = GetVirtualPath(arguments);
            switch (infoCommand)
            {
                case ShellClientCommands.GetIconState:
                    try
                    {
                        return (byte)_pilotStorage.GetState(virtualPath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ShellClientCommands.GetIconState", ex);
                        return 0;
                    }
                case ShellClientCommands.GetHistory:
                    try
                    {
                        var hasVersion = _pilotStorage.HasHistory(virtualPath);
                        return (byte)(hasVersion ? 1 : 0);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ShellClientCommands.GetHistory", ex);
                        return 0;
                    }
                case ShellClientCommands.GetSubscribers:
                    try
                    {
                        var paths = arguments.Split(new[] { ">" }, StringSplitOptions.None);
                        // For "a>b", both mapped paths go to HasSubscribers together.
                        var processedPath = Array.ConvertAll(paths, GetVirtualPath);
                        var hasSubscribers = _pilotStorage.HasSubscribers(processedPath);
                        return (byte)(hasSubscribers ? 1 : 0);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ShellClientCommands.GetSubscribers", ex);
                        return 0;
                    }
                default:
                    var message = "Unknown shell command";
                    _logger.Error(message);
                    throw new NotSupportedException(message);
            }
        }
    }
}
