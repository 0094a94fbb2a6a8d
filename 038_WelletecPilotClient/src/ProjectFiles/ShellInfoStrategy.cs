/*
 * Answers one query per call from a shell client over a named pipe with a single status byte.
 * Communicate reads a command byte and one string, and ProvideInfo asks the pilot storage about
 * the path or paths in that string. The reply byte is then written back, and the method waits for
 * the client to read it, hence IsInOut returns true.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Welletec.Pilot.ShellExtensions;
using log4net;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class ShellInfoStrategy: IShellServerCommunicateStrategy
    {
        private readonly string _serverName;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShellInfoStrategy));
        public ShellInfoStrategy(string serverName)
        {
            _serverName = serverName;
        }

        public string ServerName
        {
            get { return _serverName; }
        }

        public bool IsInOut
        {
            get { return true; }
        }

        /// <summary>
        /// A -1 command byte means the stream ended, so an IOException is thrown and no reply is
        /// written.
        /// </summary>
        public void Communicate(IPilotStorage pilotStorage, NamedPipeServerStream pipeServer)
        {
            var command = pipeServer.ReadByte();
            if (command == -1)
            {
                throw new IOException();
            }
            string path = pipeServer.ReadString();
            byte retval = ProvideInfo((byte)command, path, pilotStorage);
            pipeServer.WriteByte(retval);
            pipeServer.WaitForPipeDrain();
        }

        /// <summary>
        /// Two characters are stripped from the whole argument before the switch, outside every try
        /// block, so an argument shorter than two characters throws instead of answering. Storage
        /// failures are logged and answered with 0, the same byte as a negative answer.
        /// </summary>
        private byte ProvideInfo(byte command, string arguments, IPilotStorage pilotStorage)
        {
            var shellClientCommand = (ShellClientCommands)command;
            var path = GetVirtualPath(arguments);
            switch (shellClientCommand)
            {
                case ShellClientCommands.GetIconState:
                    
                    try
                    {
                        return (byte)pilotStorage.GetState(path);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("ShellClientCommands.GetIconState", ex);
                        return 0;
                    }

                case ShellClientCommands.GetHistory:
                    try
                    {
                        return (byte)(pilotStorage.HasHistory(path) ? 1 : 0);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("ShellClientCommands.GetHistory", ex);
                        return 0;
                    }

                case ShellClientCommands.GetSubscribers:
                    try
                    {
                        // Only this query re-splits the raw argument on ">" and strips two
                        // characters from each segment, so "a1x>b2y" becomes ["x", "y"]. The reply
                        // is 1 when HasSubscribers returns true for that set.
                        string[] paths = arguments.Split(new string[] { ">" }, StringSplitOptions.None).Select(x => GetVirtualPath(x)).ToArray();
                        
                        return (byte)(pilotStorage.HasSubscribers(paths) ? 1 : 0);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("ShellClientCommands.GetSubscribers", ex);
                        return 0;
                    }

                // Unknown commands are logged and rethrown, so no reply byte is written for them.
                default:
                    Logger.Error("Unknown shell command");
                    throw new NotSupportedException("Unknown shell command");
            }
        }

        private string GetVirtualPath(string path)
        {
            return path.Substring(2);
        }
    }
}
