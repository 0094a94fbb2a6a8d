/*
 * Hosts an admin named-pipe server that passes each received message to a command controller and
 * can send text back to the client. Start(listener) must run before SendToAdminClient, because it
 * creates both the logger and the PipeServer. A null or whitespace pipe name falls back to
 * "pilot_server_admin".
 */
using System;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.Service.Pipes
{
    internal class ServicePipeServer : IPipeAdminServer, IDisposable
    {
        private readonly string _pipeName;
        private ILogger _logger;
        private IPipeCommandController _listener;

        private PipeServer _pipeServer;

        public ServicePipeServer(string pipeName = null)
        {
            _pipeName = pipeName;
        }

        public void Start(IPipeCommandController listener)
        {
            _listener = listener;
            var log4NetLogger = log4net.LogManager.GetLogger(typeof (ServicePipeServer));
            _logger = new PipeLogger(log4NetLogger);
            Start();
        }

        private void Start()
        {
            _pipeServer = new PipeServer(string.IsNullOrWhiteSpace(_pipeName) ? "pilot_server_admin" : _pipeName,
                _logger, 1, true);
            // The handler is attached before Start, so it is in place when the server begins
            // listening.
            _pipeServer.MessageReceivedEvent += MessageReceivedEvent;
            _pipeServer.Start();
        }

        private void MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
            _listener.ProcessCommand(e.Message);
        }

        public void SendToAdminClient(string message)
        {
            try
            {
                _pipeServer.SendToClient(message);
            }
            catch (Exception e)
            {
                // Send failures are logged at info level and swallowed, so callers never see them;
                // the exception message is used as the format string.
                _logger.InfoFormat(e.Message);
            }
        }
        public void Dispose()
        {
            // The null check lets Dispose run even if Start was never called.
            _pipeServer?.Stop();
        }
    }
}
