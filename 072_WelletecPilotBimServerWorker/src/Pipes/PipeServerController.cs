/*
 * Serves the admin named pipe. Start creates the pipe server, updates the configuration file and
 * routes each received command through a switch. The handlers query or change the server and reply
 * to the client as text. Connection state messages raised by the server are logged and relayed to
 * the same client through the pipe that Start created. Any exception from a handler is caught and
 * its message becomes the reply. Dispose removes the event subscription made in the constructor
 * and stops the pipe.
 */
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.ConfigurationUpdater;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Pipes;
using log4net;
using System;
using System.Reflection;
using System.Text;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public interface IPipeServerController : IDisposable
    {
        void Start();
        void OnConnectionStateMessage(object sender, string message);
    }
    class PipeServerController : IPipeServerController
    {
        private PipeServer _pipe;
        private readonly IBimServer _bimServer;
        private readonly ILog _logger;

        public PipeServerController(IBimServer bimServer, ILog logger)
        {
            _logger = logger;
            _bimServer = bimServer;
            _bimServer.ConnectionStateMessage += OnConnectionStateMessage;
        }

        public void Start()
        {
            _pipe = new PipeServer(PipeName.PIPE_BIM_ADMIN_NAME, new PipeLogger(_logger), 1, true);
            // The configuration is updated before the pipe accepts commands, so a status request
            // reads settings that are already updated.
            ConfigurationUpdater.Update(ConnectionSettingsReader.GetSettingsPath());
            // The handler is attached before Start so that no message arrives without a handler.
            _pipe.MessageReceivedEvent += PipeOnMessageReceivedEvent;
            _pipe.Start();
        }

        /// <summary>
        /// Long and short spellings share a case, and an unknown name gets a "No action" reply that
        /// names it. Exceptions from any handler are sent back as the reply text instead of
        /// propagating into the pipe library.
        /// </summary>
        private void PipeOnMessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                var command = e.Message;

                switch (command.CommandName)
                {
                    case PipeCommandNames.CONNECT_COMMAND:
                    case PipeCommandNames.SHORT_CONNECT_COMMAND:
                        RunConnectCommand(command);
                        break;
                    case PipeCommandNames.VERSION_COMMAND:
                    case PipeCommandNames.SHORT_VERSION_COMMAND:
                        RunVersionCommand();
                        break;
                    case PipeCommandNames.SHORT_STATUS_COMMAND:
                    case PipeCommandNames.STATUS_COMMAND:
                        RunStatusCommand();
                        break;
                    case PipeCommandNames.THREADS_COUNT_COMMAND:
                    case PipeCommandNames.SHORT_THREADS_COUNT_COMMAND:
                        RunSetThreadCountCommand(command);
                        break;
                    case PipeCommandNames.COLLISION_DETECTOR_THREADS_COUNT_COMMAND:
                    case PipeCommandNames.SHORT_COLLISION_DETECTOR_THREADS_COUNT_COMMAND:
                        RunSetCollisionDetectorThreadCountCommand(command);
                        break;
                    case PipeCommandNames.CONNECT_RABBIT_MQ_COMMAND:
                    case PipeCommandNames.SHORT_CONNECT_RABBIT_MQ_COMMAND:
                        RunConnectToRabbitCommand(command);
                        break;
                    default:
                        _pipe.SendToClient("No action on the command " + command.CommandName);
                        break;
                }
            }
            catch (Exception ex)
            {
                _pipe.SendToClient(ex.Message);
            }
        }
        /// <summary>
        /// Logs every connection state message from the server and then relays it to the admin
        /// client.
        /// </summary>
        public void OnConnectionStateMessage(object sender, string message)
        {
            _logger.InfoFormat(" | Connection state message: " + message);
            _pipe.SendToClient(message);
        }

        private void SendToAdminClient(string message)
        {
            _pipe.SendToClient(message);
        }

        /// <summary>
        /// Builds a multi-line reply. It holds the server status, then either "No connection" when
        /// no settings can be read, or the stored url and login; the password is never included.
        /// </summary>
        private void RunStatusCommand()
        {
            var answer = new StringBuilder();
            answer.AppendLine("Status: " + _bimServer.GetStatus());
            
            var settings = ConnectionSettingsReader.Read();
            if (settings == null)
            {
                answer.AppendLine("Connection: No connection");
            }
            else
            {
                var connParams = settings.ConnectionParams;
                answer.AppendLine("Connection:");
                answer.AppendLine($"  url:  {connParams.Url()}");
                answer.AppendLine($"  login:  {connParams.UserName}");
            }
            SendToAdminClient(answer.ToString());
        }

        /// <summary>
        /// Reports this worker's executing assembly version in major.minor.build.revision form.
        /// </summary>
        private void RunVersionCommand()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            SendToAdminClient($"Pilot-BIM-Server version is: {version}");
        }

        /// <summary>
        /// With no arguments it calls the parameterless Connect. Otherwise url, login and password
        /// are read, and the base64 password becomes a SecureString that is disposed after Connect
        /// returns.
        /// </summary>
        private void RunConnectCommand(PipeCommand command)
        {
            if (command.Args.Count <= 0)
            {
                _bimServer.Connect();
                return;
            }

            var server = command.Args["url"];
            var login = command.Args["login"];
            var passwordBase64 = command.Args["password"];

            using (var password = passwordBase64.ConvertToSecureString())
            {
                _bimServer.Connect(server, login, password);
            }
        }

        /// <summary>
        /// Shared reply for both thread commands when the getter returns -1.
        /// </summary>
        private const string ThreadsCountUnknown = "Threads count is read once Pilot-BIM-Server has connected to Pilot-Server.";

        private void RunSetThreadCountCommand(PipeCommand command)
        {
            // Without arguments this only reports the count. -1 (no connection yet) is answered as
            // such; 0 means automatic and is shown as the processor count, e.g. "Threads count = 8"
            // on an 8-core machine.
            if (command.Args.Count < 1)
            {
                var count = _bimServer.GetThreadsCount();
                if (count == -1)
                {
                    SendToAdminClient(ThreadsCountUnknown);
                    return;
                }

                if (count == 0)
                {
                    SendToAdminClient($"Threads count set to automatic value. Threads count = {Environment.ProcessorCount}");
                }
                else
                {
                    SendToAdminClient($"Threads count = {count}");
                }
                return;
            }

            // With arguments, a "count" key is read. Text that does not parse leaves the setting
            // unchanged and gets an error reply. Example: count=4 replies "Threads count set.
            // Threads count = 4", while count=0 stores 0 and reports the processor count.
            var value = command.Args["count"];
            if (int.TryParse(value, out var threadCount))
            {
                _bimServer.SetThreadsCount(threadCount);
                var message = "Threads count set. Threads count = " + threadCount.ToString();
                if (threadCount == 0)
                {
                    message = $"Threads count set to automatic value. Threads count = {Environment.ProcessorCount}";
                }
                SendToAdminClient(message);
            }
            else
            {
                SendToAdminClient("Thread count not set. Count param must be integer.");
            }
        }

        /// <summary>
        /// Same flow as the general thread count command, but automatic (0) is reported as the
        /// collision detector's default thread count constant rather than the processor count.
        /// </summary>
        private void RunSetCollisionDetectorThreadCountCommand(PipeCommand command)
        {
            if (command.Args.Count < 1)
            {
                var count = _bimServer.GetCollisionDetectorThreadsCount();
                if (count == -1)
                {
                    SendToAdminClient(ThreadsCountUnknown);
                    return;
                }

                if (count == 0)
                {
                    SendToAdminClient($"Threads count set to automatic value. Threads count = {CollisionDetectorQueueConst.DefaultThreadCount}");
                }
                else
                {
                    SendToAdminClient($"Threads count = {count}");
                }
                return;
            }

            var value = command.Args["count"];
            if (int.TryParse(value, out var threadCount))
            {
                _bimServer.SetCollisionDetectorThreadsCount(threadCount);
                var message = "Collision detection threads count set. Threads count = " + threadCount.ToString();
                if (threadCount == 0)
                {
                    message = $"Collision detection threads count set to automatic value. Threads count = {CollisionDetectorQueueConst.DefaultThreadCount}";
                }
                SendToAdminClient(message);
            }
            else
            {
                SendToAdminClient("Collision detection thread count not set. Count param must be integer.");
            }
        }

        /// <summary>
        /// Without a hostname argument, the RabbitMQ parameters are reset to empty strings and port
        /// 0. Otherwise port falls back to 5672, the standard AMQP port, when it does not parse
        /// (for example port=abc). The port, username and password keys are read directly, unlike
        /// hostname, which is checked first.
        /// </summary>
        private void RunConnectToRabbitCommand(PipeCommand command)
        {
            if (!command.Args.ContainsKey("hostname"))
            {
                _bimServer.UpdateRabbitMqParams(string.Empty, 0, string.Empty, string.Empty);
                return;
            }

            var host = command.Args["hostname"];
            int port;
            port = int.TryParse(command.Args["port"], out var portValue) ? portValue : 5672;
            var user = command.Args["username"];
            var password = command.Args["password"];

            _bimServer.UpdateRabbitMqParams(host, port, user, password);
        }

        /// <summary>
        /// Removes the constructor's subscription so the server no longer calls into this
        /// controller, and stops the pipe only if Start created it.
        /// </summary>
        public void Dispose()
        {
            _bimServer.ConnectionStateMessage -= OnConnectionStateMessage;
            _pipe?.Stop();
        }
    }
}
