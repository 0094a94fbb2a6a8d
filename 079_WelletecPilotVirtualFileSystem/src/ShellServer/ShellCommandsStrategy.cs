using System;
using System.IO.Pipes;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using log4net;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    /// <summary>
    /// Runs the commands the shell (or a second client instance) sends: a CommandInvokeData comes
    /// in, the commands controller runs it on the client's UI dispatcher, and a CommandInvokeResult
    /// with the command's data goes back (Error when the command failed).
    /// </summary>
    public class ShellCommandsStrategy : IShellServerCommunicateStrategy
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShellCommandsStrategy));

        private readonly ICommandsController _commandsController;
        private readonly IContextThreadDispatcher _dispatcher;

        public ShellCommandsStrategy(ICommandsController commandsController, IContextThreadDispatcher dispatcher, IPilotStorage storage)
        {
            _commandsController = commandsController ?? throw new ArgumentNullException(nameof(commandsController));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public void Communicate(PipeStream stream)
        {
            var request = stream.ReadAndDeserialize<CommandInvokeData>();
            if (request == null)
                return;

            stream.SerializeAndWrite(Invoke(request));
        }

        public void CommunicateLinux(PipeStream stream)
        {
            Communicate(stream);
        }

        public CommandInvokeResult Invoke(CommandInvokeData request)
        {
            var result = new CommandInvokeResult();
            try
            {
                byte[] data = null;
                _dispatcher.Invoke(() => data = _commandsController.Invoke(request.CommandId, request.Paths, request.ExtraArgs));
                result.Data = data;
                result.Result = ShellResult.Ok;
            }
            catch (Exception e)
            {
                Logger.Error($"Shell command {request.CommandId}", e);
                result.Result = ShellResult.Error;
            }
            return result;
        }
    }
}
