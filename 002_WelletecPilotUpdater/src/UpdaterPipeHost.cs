using System;
using System.Globalization;
using System.Threading.Tasks;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.Updater
{
    /// <summary>
    /// Serves the updater's contract on its pipe (PilotUpdaterSettings.UPDATER_SERVER_PIPE_NAME):
    /// a command is named after a contract method (UpdaterCommands) and carries its arguments
    /// under the keys of the *CommandArgs classes. UnzipPackage is answered with its result; the
    /// one-way commands are answered with an empty text at once and run afterwards, as the client
    /// that sent them may have to close first. An error is answered with its message.
    /// Users need no administrator rights: the client updates itself under the user's account.
    /// </summary>
    public class UpdaterPipeHost : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpdaterPipeHost));

        private readonly IUpdaterServiceContract _service;
        private readonly string _pipeName;
        private PipeServer _pipeServer;

        public UpdaterPipeHost(IUpdaterServiceContract service, string pipeName = PilotUpdaterSettings.UPDATER_SERVER_PIPE_NAME)
        {
            _service = service;
            _pipeName = pipeName;
        }

        public void Open()
        {
            _pipeServer = new PipeServer(_pipeName, new PipeLogger(Logger), 1, false);
            _pipeServer.MessageReceivedEvent += OnMessageReceived;
            _pipeServer.Start();
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // An exception goes back to PipeServer, which answers the client with its message.
            _pipeServer.SendToClient(Execute(e.Message) ?? string.Empty);
        }

        private string Execute(PipeCommand command)
        {
            var args = command.Args;
            switch (command.CommandName)
            {
                case UpdaterCommands.UNZIP_PACKAGE_COMMAND:
                    return _service.UnzipPackage(args[UnzipCommandArgs.ZIP_PATH_ARG], args[UnzipCommandArgs.SEARCH_TAG_ARG], args[UnzipCommandArgs.ENVIROMENT_ARG]);
                case UpdaterCommands.UPDATE_SERVICE_COMMAND:
                    {
                        var serviceName = args[UpdateServerCommandArgs.SERVICE_NAME_ARG];
                        var zipPath = args[UpdateServerCommandArgs.ZIP_PATH_ARG];
                        var searchTag = args[UpdateServerCommandArgs.SEARCH_TAG_ARG];
                        var environment = args[UpdateServerCommandArgs.ENVIROMENT_ARG];
                        RunOneWay(command.CommandName, () => _service.StartUpdateServer(serviceName, zipPath, searchTag, environment));
                        return string.Empty;
                    }
                case UpdaterCommands.UPDATE_CLIENT_COMMAND:
                    {
                        var appId = int.Parse(args[UpdateClientCommandArgs.APP_ID_ARG], CultureInfo.InvariantCulture);
                        var userLogin = args[UpdateClientCommandArgs.USER_LOGIN_ARG];
                        var appPath = args[UpdateClientCommandArgs.APP_PATH_ARG];
                        var packagePath = args[UpdateClientCommandArgs.PACKAGE_PATH_ARG];
                        RunOneWay(command.CommandName, () => _service.StartClientUpdate(appId, userLogin, appPath, packagePath));
                        return string.Empty;
                    }
                case UpdaterCommands.RESTART_CLIENT_COMMAND:
                    {
                        var appId = int.Parse(args[RestartClientCommandArgs.APP_ID_ARG], CultureInfo.InvariantCulture);
                        var userLogin = args[RestartClientCommandArgs.USER_LOGIN_ARG];
                        var appPath = args[RestartClientCommandArgs.APP_PATH_ARG];
                        RunOneWay(command.CommandName, () => _service.RestartClient(appId, userLogin, appPath));
                        return string.Empty;
                    }
                default:
                    throw new PilotUpdaterException("Unknown command: {0}", command.CommandName);
            }
        }

        private static void RunOneWay(string commandName, Action operation)
        {
            Task.Run(() =>
            {
                try
                {
                    operation();
                }
                catch (Exception ex)
                {
                    Logger.Error(commandName + " failed", ex);
                }
            });
        }

        public void Dispose()
        {
            _pipeServer?.Stop();
        }
    }
}
